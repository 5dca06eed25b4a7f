using System;
using System.Threading;

namespace Tests
{
    public static class Wait
    {
        /// <summary>Waits until the condition holds, at most the given seconds; tells whether it held.</summary>
        public static bool For(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
