using System;
using System.Collections.Generic;

namespace SydaRio.DtmManager.Communication.Hart
{
    /// <summary>
    /// Represent a dedicated list for HART response error code.
    /// </summary>
    public class HartErrorCodeList : List<int>
    {
        private const int MinimumHartErrorCode = 1;
        private const int MaximumHartErrorCode = 127;

        #region Public Methods
        /// <summary>
        /// Override the Add to Handle the exception when invalid Error code is added to Hart Error code list
        /// </summary>
        /// <param name="item">hart error response code.</param>
        public new void Add(int item)
        {
            // Valid codes are 1 to 127 inclusive; 0 and 128 both throw. As with HartCommandList,
            // the check applies only through this type's Add.
            if (IsInvalidErrorCode(item))
            {
                throw new ArgumentException("The HART error response code should be within 1 to 127.", "item");
            }

            base.Add(item);
        }

        /// <summary>
        /// Check specified response code is in error code list.
        /// </summary>
        public bool IsErrorResponseCode(int code)
        {
            // Duplicates are allowed in the list and do not change the result.
            if (Exists(item => item == code))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Check invalid error code.
        /// </summary>
        /// <param name="code">Hart error response code.</param>
        /// <returns>true if invalid response code; Otherwise false.</returns>
        private bool IsInvalidErrorCode(int code)
        {
            if (code < MinimumHartErrorCode)
            {
                return true;
            }

            if (code > MaximumHartErrorCode)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
