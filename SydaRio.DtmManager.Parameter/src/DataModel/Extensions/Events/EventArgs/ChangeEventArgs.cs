/*
 * Common base for the change event arguments. It holds the path of the affected element, which is
 * set once in the constructor.
 */
using SydaRio.DtmManager.Parameter.DataModel;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using System;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs
{
    public abstract class ChangeEventArgs : System.EventArgs
    {
        protected ChangeEventArgs(ElementPath path)
        {
            Path = path;
        }

        public ElementPath Path { get; private set; }
    }
}
