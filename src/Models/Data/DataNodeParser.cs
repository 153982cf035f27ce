/*
 * Carries the plugin key, rule node, field collection and view type that
 * EngineDataContext.FindChainNode assigns to each node of a rule chain.
 */
namespace AnalyzeUI.Engine.Models.Data
{
    using AnalyzeKit.Rule;

    public class DataNodeParser
    {
        /// <summary>
        /// 数据源所属插件 Key
        /// </summary>
        public string Plugin { get; set; }

        public RuleNode RuleNode { get; set; }

        public FieldCollection Fields { get; set; }

        public string ViewType { get; set; }
    }
}
