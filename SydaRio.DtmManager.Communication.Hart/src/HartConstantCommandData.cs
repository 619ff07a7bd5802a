using SydaRio.DtmManager.Parameter;

namespace SydaRio.DtmManager.Communication.Hart
{
    /// <summary>
    /// Represents a constant Hart command data with value known at the time of loading the bus mapping model.
    /// </summary>
    /// <typeparam name="T">The type of value to be stored in the command data instance.</typeparam>
    public class HartConstantCommandData<T> : HartCommandData
    {
        /// <summary>
        /// Denotes an instance of the HartConstantCommandData class containing the specified value at the specified bit position and bit length in the overall HART command data.
        /// </summary>
        /// <param name="bitPosition">The bit position of the data.</param>
        /// <param name="bitLength">The bit length of the data.</param>
        /// <param name="format">The data format.</param>
        /// <param name="constantValue">The constant value.</param>
        public HartConstantCommandData(int bitPosition, int bitLength, HartCommandDataFormat format, T constantValue)
            : base(bitPosition, bitLength, format, true)
        {
            // Passes isConstant true to the base, so IsConstant is always true for this type.
            ConstantValue = constantValue;
        }

        #region Public Properties
        /// <summary>
        /// Gets the constant value stored in this instance.
        /// </summary>
        public T ConstantValue { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the constant value stored in this HART command data.
        /// </summary>
        /// <param name="workingCopy">Working copy of the parameter model.</param>
        /// <returns>The constant value stored in the command data (boxed as an object).</returns>
        ///
        /// <remarks>
        /// Working copy is not used, it is not required to get constant value
        /// </remarks>
        public override object GetValue(IWorkingCopy workingCopy)
        {
            return ConstantValue;
        }

        /// <summary>
        /// Sets the constant value of this HART command data to the specified value.
        /// </summary>
        /// <remarks>
        /// The new value should be of type T; otherwise the method will have no effect and the old value will be kept.
        /// </remarks>
        /// <param name="value">The new constant value.</param>
        /// <param name="workingCopy">Working copy of the parameter model.</param>
        public override void SetValue(object value, IWorkingCopy workingCopy)
        {
            // A value of another type is silently ignored. For a reference type T, null also fails
            // the "is" test, so null can never be set this way.
            if (value is T)
            {
                ConstantValue = (T)value;
            }
        }

        /// <summary>
        /// Sets the Error Handling info in Parameter Data to Working Copy
        /// </summary>
        /// <param name="errorInfo">The Error Info</param>
        /// <param name="workingCopy">Working copy of the parameter model.</param>
        ///
        /// <remarks>
        /// Empty because Constant Data never have parameters and so no Error Handling available
        /// </remarks>
        public override void SetErrorInfo(string errorInfo, IWorkingCopy workingCopy)
        {
        }

        /// <summary>
        /// Overriding Equals
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (GetType() != obj.GetType())
            {
                return false;
            }

            var hartConstantCommandData = obj as HartConstantCommandData<T>;
            return Equals(hartConstantCommandData);
        }

        /// <summary>
        /// Overloaded Equals
        /// </summary>
        public bool Equals(HartConstantCommandData<T> hartConstCommandData)
        {
            if (hartConstCommandData == null)
            {
                return false;
            }

            // Check for BitLength
            if (BitLength != hartConstCommandData.BitLength)
            {
                return false;
            }

            // Check for BitPosition
            if (BitPosition != hartConstCommandData.BitPosition)
            {
                return false;
            }

            // Check for DataFormat
            if (Format != hartConstCommandData.Format)
            {
                return false;
            }

            // If both are not null , check for Constant Value equality
            if ((object)ConstantValue == (object)hartConstCommandData.ConstantValue)
            {
                return true;
            }

            if (ConstantValue != null)
            {
                if (!ConstantValue.Equals(hartConstCommandData.ConstantValue))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Override GetHashCode
        /// </summary>
        public override int GetHashCode()
        {
            return BitLength ^ BitPosition ^ (int)Format ^ (ConstantValue == null ? 0 : ConstantValue.GetHashCode());
        }
        #endregion
    }
}
