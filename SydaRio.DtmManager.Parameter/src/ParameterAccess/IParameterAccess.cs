using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.ParameterAccess
{
    public interface IParameterBrowser
    {
        /// <summary>
        /// Null when no parameter has this id.
        /// </summary>
        IParameter GetParameter(string id);
        IEnumerable<IParameter> AllParameters { get; }
    }

    public interface IParameterAccess : IParameterBrowser
    {
        /// <summary>
        /// parameterType is the name the type context knows the type by.
        /// </summary>
        IParameter AddParameter(string id, string parameterType);
        void RemoveParameter(string id);
    }
}
