using SydaRio.DtmManager.Parameter.DataModel.Common;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.References
{
    /// <summary>
    /// Turns an indirect segment of a ReferencePath into the path it points to.
    /// </summary>
    public delegate ElementPath IndirectionResolver(ElementPath path);
}
