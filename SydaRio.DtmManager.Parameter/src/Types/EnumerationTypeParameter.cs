/*
 * Adds an entry list to the base parameter, kept in the property store as a read-only copy, and a
 * membership test that derived classes use to check an integer against the entries' values.
 */
using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Base parameter with enumeration type
    /// </summary>
    public class EnumerationTypeParameter : ParameterWithBaseProperties
    {
        #region Constructors

        public EnumerationTypeParameter(ValueSource valueSource)
            : base(valueSource)
        { }

        #endregion Constructors

        #region Operations

        #region IEnumerationProperties

        public virtual IEnumerable<EnumerationEntry> Entries
        {
            get
            {
                return GetInternalValue<ReadOnlyCollection<EnumerationEntry>>(PropertyIds.Entries);
            }
            set
            {
                // ToList copies the incoming sequence, so later changes to the caller's collection
                // don't reach the stored list; a null value throws here.
                ReadOnlyCollection<EnumerationEntry> entries = new ReadOnlyCollection<EnumerationEntry>(value.ToList());
                SetInternalValue<ReadOnlyCollection<EnumerationEntry>>(PropertyIds.Entries, entries);
            }
        }

        #endregion IEnumerationProperties

        /// <summary>
        /// Throws if Entries is null; EnumerationOnlineParameter checks for a null or empty list
        /// before calling this.
        /// </summary>
        protected virtual bool IsValidEnumerationValue(int value)
        {
            return Entries.Any(entry => entry.Value.Equals(value));
        }

        #endregion Operations
    }
}
