/*
 * Event message listing the controls to update and the pages to exclude, both as string sequences
 * that stay null unless set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public class RefreshControlDataEventData : DtmEventMessage
    {
        [DataMember]
        public IEnumerable<string> ControlsToUpdate { get; set; }

        [DataMember]
        public IEnumerable<string> ExcludePages { get; set; }
    }
}
