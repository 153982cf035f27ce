// Replacement of AnalyzeKit's rule reader: the chain of rule nodes that a rule path names in a
// rule file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace AnalyzeKit.Rule
{
    public enum ConfigType
    {
        Main,
        Table
    }

    public class RuleField
    {
        public string Key { get; set; }
        public string Name { get; set; }
    }

    public class FieldCollection : List<RuleField>
    {
    }

    public class RuleIcon
    {
        public string Base64 { get; set; }
    }

    public class RuleConfig
    {
        public ConfigType ConfigType { get; set; }
        public int Sort { get; set; }
        public string Key { get; set; }
        public string Type { get; set; }
        public RuleIcon Icon { get; set; }
        public FieldCollection Fields { get; set; } = new FieldCollection();
    }

    public class RuleNode
    {
        private string parameter = string.Empty;

        public string Path { get; set; }
        public string Name { get; set; }
        public string Parameter { get => parameter; set => parameter = value ?? string.Empty; }
        public RuleConfig Config { get; set; } = new RuleConfig();
        public List<RuleNode> Nodes { get; set; } = new List<RuleNode>();
    }

    /// <summary>
    /// The rule nodes of a rule path, one per level, with the rule file's ExtendedData.
    /// </summary>
    public class RuleNodeChain : List<RuleNode>
    {
        public Dictionary<string, string> ExtendedData { get; set; } = new Dictionary<string, string>();
    }

    public static class RuleFactory
    {
        private sealed class RuleFile
        {
            public Dictionary<string, string> ExtendedData { get; set; } = new Dictionary<string, string>();
            public List<RuleNode> Nodes { get; set; } = new List<RuleNode>();
        }

        /// <summary>
        /// Walks rulePath ("App/Message") one level per segment by Path; an unknown segment throws.
        /// </summary>
        public static RuleNodeChain Get(string ruleFile, string rulePath)
        {
            var file = JsonConvert.DeserializeObject<RuleFile>(File.ReadAllText(ruleFile));
            var chain = new RuleNodeChain { ExtendedData = file.ExtendedData ?? new Dictionary<string, string>() };
            var nodes = file.Nodes;
            foreach (var segment in rulePath.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                var node = nodes?.FirstOrDefault(x => x.Path == segment)
                           ?? throw new KeyNotFoundException($"Rule path {rulePath} has no node {segment} in {ruleFile}");
                chain.Add(node);
                nodes = node.Nodes;
            }
            return chain;
        }
    }
}
