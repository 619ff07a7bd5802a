#region Using clause

using System.Collections.ObjectModel;

#endregion Using clause

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor
{
    #region Class: RulesCollection

    /// <summary>
    /// Contains an in-order collection of IRule's for use with RuleProcessor
    /// </summary>
    public class RulesCollection : Collection<IRule>
    {
    }
    #endregion Class: RulesCollection
}
