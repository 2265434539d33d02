// The cleanup rules' contracts (VFS/Rule, RuleFactory, RuleMapper), declared nowhere; the members their code uses.
namespace Dalrotia.SystemSpeedup.Core.Host.Services.VFS
{
    /// <summary>How a rule's location relates to a folder: not at all, the folder is in it, or it lies deeper.</summary>
    public enum Validity
    {
        None,
        Active,
        InSubFolder
    }

    public interface IRule
    {
        string Category { get; set; }
        string SubCategory { get; set; }
        string AppTitle { get; set; }
    }

    public interface IRuleFactory
    {
        void InitSession(int sessionId);
        IRule Create(string line, System.Action<string, IRule> onGlobalExtensionRule);
    }

    public interface IMappingRule
    {
        string OldCategory { get; }
        string OldSubCategory { get; }
        string OldAppTitle { get; }
        string NewCategory { get; }
        string NewSubCategory { get; }
        string NewAppTitle { get; }
    }

    public class MappingRule : IMappingRule
    {
        public string OldCategory { get; set; }
        public string OldSubCategory { get; set; }
        public string OldAppTitle { get; set; }
        public string NewCategory { get; set; }
        public string NewSubCategory { get; set; }
        public string NewAppTitle { get; set; }
    }

    public interface IRuleMapper
    {
        IMappingRule Create(string line);
        void Apply(IRule rule, IMappingRule mappingRule);
    }
}
