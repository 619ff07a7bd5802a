using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor
{
    /// <summary>
    /// A rule of a RuleProcessor: rules run in ascending Precedence on every operation they match,
    /// once before and once after it runs. With EnableRules the rule's own calls pass the rules too.
    /// </summary>
    public interface IRule
    {
        int Precedence { get; }
        bool EnableRules { get; }
        bool Matches(IOperation operation);
        void Execute(IOperation operation, IDataModel dataModel);
    }
}
