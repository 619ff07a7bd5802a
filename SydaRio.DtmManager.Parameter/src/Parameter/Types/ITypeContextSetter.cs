using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.Parameter.Types
{
    /// <summary>
    /// Hands a newly created parameter the type context it was created in.
    /// </summary>
    internal interface ITypeContextSetter
    {
        void SetTypeContext(ITypeContext typeContext);
    }
}
