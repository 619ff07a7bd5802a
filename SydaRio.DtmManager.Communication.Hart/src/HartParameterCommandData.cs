using System;

using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Communication.Hart
{
    /// <summary>
    /// Represents a Hart command data associated with a parameter in parameter model.
    /// </summary>
    public class HartParameterCommandData : HartCommandData
    {
        /// <summary>
        /// Initializes a new instance of the HartParameterCommandData class.
        /// </summary>
        /// <param name="bitPosition">Specify the bit position of the data.</param>
        /// <param name="bitLength">Specify the bit length of the data.</param>
        /// <param name="format">Specifies the format of the data.</param>
        /// <param name="parameterId">Specifies the unique parameter id.</param>
        public HartParameterCommandData(
            int bitPosition,
            int bitLength,
            HartCommandDataFormat format,
            string parameterId) : base(bitPosition, bitLength, format)
        {
            ParameterId = parameterId;
        }

        #region Public Properties
        /// <summary>
        /// Gets the unique id of the parameter associated in parameter model.
        /// </summary>
        public string ParameterId
        {
            get;
            private set;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the parameter value from the working copy.
        /// </summary>
        /// <param name="workingCopy">Working copy of the parameter model.</param>
        public override object GetValue(IWorkingCopy workingCopy)
        {
            if (workingCopy == null)
            {
                throw new ArgumentNullException("workingCopy");
            }

            // A parameter id that is unknown to the working copy makes this method return null
            // instead of throwing.
            IParameter parameter = workingCopy.ParameterAccess.GetParameter(ParameterId);
            if (parameter != null)
            {
                if (parameter.HasProperty((ushort)PropertyIds.Value))
                {
                    // A parameter without a Value property also returns null, so null cannot tell
                    // "no parameter" apart from "no value".
                    return parameter.GetProperty<object>((ushort)PropertyIds.Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the parameter value to the working copy.
        /// </summary>
        /// <param name="value">Value to be set.</param>
        /// <param name="workingCopy">Working copy of the parameter model.</param>
        public override void SetValue(object value, IWorkingCopy workingCopy)
        {
            if (workingCopy == null)
            {
                throw new ArgumentNullException("workingCopy");
            }

            IParameter parameter = workingCopy.ParameterAccess.GetParameter(ParameterId);
            if (parameter != null)
            {
                if (parameter.HasProperty((ushort)PropertyIds.Value))
                {
                    // Each step is guarded separately, so a parameter with only some of these
                    // properties gets only those set.
                    parameter.SetProperty((ushort)PropertyIds.Value, value);
                }

                // A successful write clears any error state left by an earlier SetErrorInfo on
                // this parameter.
                if (parameter.HasProperty((ushort)PropertyIds.IsInsecure))
                {
                    parameter.SetProperty((ushort)PropertyIds.IsInsecure, false);
                }

                if (parameter.HasProperty((ushort)PropertyIds.ErrorInfo))
                {
                    parameter.SetProperty<string>((ushort)PropertyIds.ErrorInfo, null);
                }
            }
        }

        /// <summary>
        /// Sets the Error Handling info in Parameter Data to Working Copy
        /// </summary>
        /// <param name="errorInfo">The Error Info</param>
        /// <param name="workingCopy">Working copy of the parameter model.</param>
        public override void SetErrorInfo(string errorInfo, IWorkingCopy workingCopy)
        {
            if (workingCopy == null)
            {
                throw new ArgumentNullException("workingCopy");
            }

            IParameter parameter = workingCopy.ParameterAccess.GetParameter(ParameterId);
            if (parameter != null)
            {
                // The value itself is left untouched; only the error flag and info text change.
                if (parameter.HasProperty((ushort)PropertyIds.IsInsecure))
                {
                    parameter.SetProperty((ushort)PropertyIds.IsInsecure, true);
                }

                if (parameter.HasProperty((ushort)PropertyIds.ErrorInfo))
                {
                    parameter.SetProperty((ushort)PropertyIds.ErrorInfo, errorInfo);
                }
            }
        }

        /// <Summary>
        /// Overriding Equals
        /// </Summary>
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

            var hartParameterCommandData = obj as HartParameterCommandData;

            return Equals(hartParameterCommandData);
        }

        /// <summary>
        /// Overloaded Equals
        /// </summary>
        public bool Equals(HartParameterCommandData hartParameterCommandData)
        {
            if (hartParameterCommandData == null)
            {
                return false;
            }

            // Check for BitLength
            if (BitLength != hartParameterCommandData.BitLength)
            {
                return false;
            }

            // Check for BitPosition
            if (BitPosition != hartParameterCommandData.BitPosition)
            {
                return false;
            }

            // Check for DataFormat
            if (Format != hartParameterCommandData.Format)
            {
                return false;
            }

            // Check for ParameterId, Done Null Checks because ParameterId is a String and can be null
            if (ParameterId == hartParameterCommandData.ParameterId)
            {
                return true;
            }

            if (ParameterId == null || !ParameterId.Equals(hartParameterCommandData.ParameterId))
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
            return BitLength ^ BitPosition ^ (int)Format ^ (ParameterId == null ? 0 : ParameterId.GetHashCode());
        }
        #endregion
    }
}
