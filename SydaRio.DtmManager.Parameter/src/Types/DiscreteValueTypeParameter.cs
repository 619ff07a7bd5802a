/*
 * Adds an optional list of allowed values to a parameter type. The list is kept as a read-only
 * snapshot in the base property store, and IsValidDiscreteValue checks a candidate against it,
 * accepting any value when the list is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Types
{
    public abstract class DiscreteValueTypeParameter<TValue> : ParameterWithBaseProperties, IDistinctValueProperties<TValue>
    {
        #region Construction

        protected DiscreteValueTypeParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        #endregion // Construction

        #region Protected interface

        /// <summary>
        /// This returns true only when DistinctValues is non-null and has at least one entry.
        /// </summary>
        protected bool SupportDiscreteValue()
        {
            if (DistinctValues == null)
            {
                return false;
            }

            if (DistinctValues.Any())
            {
                return true;
            }

            return false;
        }

        protected virtual bool IsValidDiscreteValue(TValue value)
        {
            if (SupportDiscreteValue() == false)
            {
                return true;
            }

            // Each entry's Value is compared to the candidate with Equals, and the method returns
            // true on the first match.
            return DistinctValues.Any(distinctValue => distinctValue.Value.Equals(value));
        }

        #endregion // Protected interface

        #region IDistinctValueProperties implementation

        public IEnumerable<DistinctValue<TValue>> DistinctValues
        {
            get { return GetInternalValue<IEnumerable<DistinctValue<TValue>>>((ushort)PropertyIds.DistinctValues); }
            set
            {
                ReadOnlyCollection<DistinctValue<TValue>> collection = null;

                if (value != null)
                {
                    // ToList enumerates the input once and copies it. Later changes to the
                    // caller's sequence do not reach the stored collection, and readers cannot
                    // modify it. A null value stores null, which means no allowed list.
                    collection = new ReadOnlyCollection<DistinctValue<TValue>>(value.ToList());
                }

                SetInternalValue((ushort)PropertyIds.DistinctValues, collection);
            }
        }

        #endregion // IDistinctValueProperties implementation
    }
}
