// Stand-in server: reads the seed files of data/ once.
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json.Nodes;

namespace StubServer
{
    public class SeedData
    {
        private readonly string _folder;
        private readonly ConcurrentDictionary<string, JsonNode> _files = new ConcurrentDictionary<string, JsonNode>();

        public SeedData(string folder)
        {
            _folder = folder;
        }

        /// <summary>A fresh copy of data/NAME.json, safe to change.</summary>
        public JsonNode Load(string name)
        {
            var node = _files.GetOrAdd(name, n => JsonNode.Parse(File.ReadAllText(Path.Combine(_folder, n + ".json"))));
            return node.DeepClone();
        }
    }
}
