using System.Collections.Generic;

namespace SydaRio.DtmManager.Communication.Hart
{
    /// <summary>
    /// Sets a Hart command type.
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// Denotes command to read from field device.
        /// </summary>
        Read,

        /// <summary>
        /// Denotes command to write to field device.
        /// </summary>
        Write,

        /// <summary>
        /// Denotes Operation on field device.
        /// </summary>
        Operation
    }

    /// <summary>
    /// Represents a HART command.
    /// </summary>
    public class HartCommand
    {
        /// <summary>
        /// Initializes a new instance of the HartCommand class.
        /// </summary>
        /// <param name="commandNumber">HART command number.</param>
        /// <param name="commandType">Type of this command can be Write, Read or Operation</param>
        public HartCommand(byte commandNumber, CommandType commandType)
            : this(commandNumber, 0, commandType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the HartCommand class.
        /// </summary>
        /// <param name="commandNumber">HART command number.</param>
        /// <param name="transactionId">Set this Transaction Id only if there are more than one command of same command number is used in single bus mapping model.</param>
        /// <param name="commandType">Type of this command can be Write, Read or Operation.</param>
        public HartCommand(byte commandNumber, byte transactionId, CommandType commandType)
        {
            // The two-argument constructor lands here with transactionId 0, which is the value the
            // comparer and the duplicate check in HartCommandList rely on.
            CommandNumber = commandNumber;
            CommandType = commandType;
            TransactionId = transactionId;

            // All three collections start empty, never null, so callers can add to them right away
            // without checking.
            ErrorResponseCodes = new HartErrorCodeList();
            RequestData = new List<HartCommandData>();
            ResponseData = new List<HartCommandData>();
        }

        /// <summary>
        /// Gets HART command number.
        /// </summary>
        public byte CommandNumber
        {
            // Number, type and transaction id are fixed after construction, so a command's
            // identity in HartCommandList cannot change after it is added.
            get;
            private set;
        }

        /// <summary>
        /// Gets Transaction ID which is used to distinguish two commands whose command numbers are same. By default it will be set to 0.
        /// </summary>
        public byte TransactionId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets Command type.
        /// </summary>
        public CommandType CommandType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets error response codes specific to current commands.
        /// </summary>
        public HartErrorCodeList ErrorResponseCodes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets hart command request data.
        /// </summary>
        public List<HartCommandData> RequestData
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets hart command response data.
        /// </summary>
        public List<HartCommandData> ResponseData
        {
            get;
            private set;
        }
    }
}
