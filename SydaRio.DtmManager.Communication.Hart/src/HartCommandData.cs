using SydaRio.DtmManager.Parameter;

namespace SydaRio.DtmManager.Communication.Hart
{
    /// <summary>
    /// Sets format of Hart Command data.
    /// </summary>
    public enum HartCommandDataFormat
    {
        /// <summary>
        /// Format not specified.
        /// </summary>
        Undefined,

        /// <summary>
        /// if format is in bits.
        /// </summary>
        Bits,

        /// <summary>
        /// if format is in date time.
        /// </summary>
        Date,

        /// <summary>
        /// if format is in time.
        /// </summary>
        Time,

        /// <summary>
        /// if format is enumerated.
        /// </summary>
        Enum,

        /// <summary>
        /// if format is latine.
        /// </summary>
        Latin1,

        /// <summary>
        /// if format is packed ascii.
        /// </summary>
        PackedAscii,

        /// <summary>
        /// if format is unsigned.
        /// </summary>
        Unsigned,

        /// <summary>
        /// if format is signed.
        /// </summary>
        Signed,

        /// <summary>
        /// if format is float.
        /// </summary>
        Float
    }

    /// <summary>
    /// Represents a Hart command data.
    /// </summary>
    public abstract class HartCommandData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HartCommandData"/> class.
        /// </summary>
        /// <param name="bitPosition">Specify the bit position of the data.</param>
        /// <param name="bitLength">Specify the bit length of the data.</param>
        /// <param name="format">Specifies the format of the data.</param>
        protected HartCommandData(int bitPosition, int bitLength, HartCommandDataFormat format)
            : this(bitPosition, bitLength, format, false)
        {
            // Runs after the chained constructor has already set the same values, with IsConstant
            // false.
            BitPosition = bitPosition;
            BitLength = bitLength;
            Format = format;
        }

        /// <summary>
        /// Constructor with IsConstant provided
        /// </summary>
        protected HartCommandData(int bitPosition, int bitLength, HartCommandDataFormat format, bool isConstant)
        {
            BitPosition = bitPosition;
            BitLength = bitLength;
            Format = format;
            IsConstant = isConstant;
        }

        /// <summary>
        /// Gets the bit position of this command data.
        /// </summary>
        public int BitPosition
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the bit length of this command data.
        /// </summary>
        public int BitLength
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the format of this command data.
        /// </summary>
        public HartCommandDataFormat Format
        {
            // Format has a public setter and takes part in Equals and GetHashCode, so changing it
            // on an instance held in a hashed collection leaves that instance in the wrong bucket.
            get;
            set;
        }

        /// <summary>
        /// Denote if the data of is constant
        /// </summary>
        public bool IsConstant
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the parameter value from the working copy.
        /// </summary>
        /// <param name="workingCopy">Working copy of the parameter model.</param>
        public abstract object GetValue(IWorkingCopy workingCopy);

        /// <summary>
        /// Sets the parameter value to the working copy.
        /// </summary>
        /// <param name="value">Value to be set.</param>
        /// <param name="workingCopy">Working copy of the parameter model.</param>
        public abstract void SetValue(object value, IWorkingCopy workingCopy);

        /// <summary>
        /// Sets the Error Handling info in Parameter Data to Working Copy.
        /// </summary>
        /// <param name="errorInfo">The Error Info</param>
        /// <param name="workingCopy">Working copy of the parameter model.</param>
        public abstract void SetErrorInfo(string errorInfo, IWorkingCopy workingCopy);

        /// <summary>
        /// Overriding Equals
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Exact runtime type match: a constant data and a parameter data with the same layout
            // are never equal.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            var hartCommandData = obj as HartCommandData;
            return Equals(hartCommandData);
        }

        /// <summary>
        /// Overloaded Equals
        /// </summary>
        public bool Equals(HartCommandData hartCommandData)
        {
            // This overload compares only BitLength, BitPosition and Format; IsConstant and any
            // subclass fields are not looked at here.
            if (hartCommandData == null)
            {
                return false;
            }

            // Check for BitLength
            if (BitLength != hartCommandData.BitLength)
            {
                return false;
            }

            // Check for BitPosition
            if (BitPosition != hartCommandData.BitPosition)
            {
                return false;
            }

            // Check for DataFormat
            if (Format != hartCommandData.Format)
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
            // Combines only the fields Equals checks. Example: BitLength 8, BitPosition 8, Format
            // Undefined (0) gives 8 ^ 8 ^ 0 = 0.
            return BitLength ^ BitPosition ^ (int)Format;
        }
    }
}
