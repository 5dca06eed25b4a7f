// Stand-in for the phone (see Phone): reads commands from standard input, one a line, and prints the screen after
// each, so a file of commands can be piped in.
using System;

namespace StandInDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var phone = Phone.Start();
            Console.Write(phone.Now());
            Console.Write(phone.Show());
            string line;
            while (!phone.Finished && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                    break;
                Console.Write(phone.Do(line));
            }
        }
    }
}
