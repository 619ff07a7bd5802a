/*
 * Writes bus mapping diagnostics to a set of rotating log files without blocking callers. Each Log
 * method checks the configured level, builds a message stamped with the system tag and current
 * time, and queues it. A single thread pool worker drains the queue. Before each write it moves to
 * a new file when the current one is over the size limit and deletes the oldest file when there
 * are too many, then writes through a StreamLocker whose named mutex keeps processes apart.
 * Construction must succeed first: it finds or creates a per-user configuration file, reads the
 * limits and picks the file to continue.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using Fdt.Communication;
using SydaRio.DtmManager.Communication.BusMapping.Exceptions;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    /// <summary>
    /// Default implementation of interface IBusMappingLogger. Log messages type of append, normal,
    /// warning and error will be kept in one log file, and when the file reaches the threshold of max file 
    /// size or max file quantity, a new log file will be crated to keep log messages emitted since then. At last, 
    /// there'll be at most 'MaximumFileQuantity' log files, each of which is about 'MaximumFileSize' bytes.
    /// The log files are kept in the folder of the log configuration file.
    /// </summary>
    public class BusMappingLogger : IBusMappingLogger, IDisposable
    {
        #region Fields and Properties

        #region Constants

        /// <summary>
        /// Used when the configured maximum file count is zero or less; with 8, a ninth log file
        /// makes the worker delete the oldest one before the next write.
        /// </summary>
        private const int DefaultFileQuantity = 8;

        /// <summary>
        /// Byte threshold used when the configured size is zero or less; it is compared with the
        /// file length before each write, so a file can pass it by one message.
        /// </summary>
        private const long DefaultFileSize = 15240L;

        /// <summary>
        /// Log files are named this prefix plus DateTime.Now.Ticks plus ".xml"; the prefix is also
        /// matched as a regular expression anywhere in a full path to recognise existing log files.
        /// </summary>
        private const string LogFileNamePrefix = "dtmMANAGER.BusMapping.Output.";

        /// <summary>
        /// Folder pair that every root path must contain, built with the platform separator, e.g.
        /// FDT\DTMS on Windows; GetRelativeDtmRootPath cuts the root path at its first occurrence.
        /// </summary>
        private static readonly string DtmRootPrefix =
            String.Format(CultureInfo.InvariantCulture, @"FDT{0}DTMS", Path.DirectorySeparatorChar);

        /// <summary>
        /// Same pair with the alternative separator, so root paths written with forward slashes are
        /// accepted too.
        /// </summary>
        private static readonly string AlternativeDtmRootPrefix =
            String.Format(CultureInfo.InvariantCulture, @"FDT{0}DTMS", Path.AltDirectorySeparatorChar);

        /// <summary>
        /// The configuration file is looked up and created under the temp folder, and the folder
        /// holding it is also where the log files are kept.
        /// </summary>
        private static readonly string LogConfigFileName = @"dtmMANAGER.BusMapping.config";
        
        #endregion

        #region Member variables

        /// <summary>
        /// Pending messages in arrival order, filled by any caller thread and drained by the
        /// worker; touched only under _lockObj.
        /// </summary>
        private readonly Queue<LogMessage> _logMessages = new Queue<LogMessage>();
        
        /// <summary>
        /// The tag of owner dtmMANAGER system.
        /// </summary>
        private Guid _dtmSystemTag;

        /// <summary>
        /// The locker for underlying file stream.
        /// </summary>
        private StreamLocker _streamLocker;

        /// <summary>
        /// Guards the queue and _processingLogMessage together, so a worker cannot clear the flag
        /// while a caller's message goes unseen; no file work is done while it is held.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Indicating whether this object has been disposed.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// True while a worker drains the queue; set and cleared only under _lockObj, which keeps
        /// at most one worker writing at a time.
        /// </summary>
        private bool _processingLogMessage = false;
        
        #endregion

        /// <summary>
        /// Gets the tag of owner dtmMANAGER system.
        /// </summary>
        protected Guid DtmSystemTag
        {
            get
            {
                return _dtmSystemTag;
            }
        }

        /// <summary>
        /// Gets the log configuration file path.
        /// </summary>
        protected string LogConfigFilePath { get; private set; }

        /// <summary>
        /// Gets the log file path where log messages are kept.
        /// </summary>
        protected string LogFilePath { get; private set; }

        /// <summary>
        /// Read once during construction, so later edits to the configuration file only take effect
        /// in a new instance; its limits have already been replaced by the defaults when they were
        /// zero or less.
        /// </summary>
        protected BusMappingLogConfiguration LogConfiguration { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Create a BusMappingLogger instance.
        /// </summary>
        /// <param name="dtmRootPath">dtmMANAGER root path.</param>
        /// <param name="dtmSystemTag">The tag of owner dtmMANAGER system.</param>
        public BusMappingLogger(string dtmRootPath, Guid dtmSystemTag)
        {
            // Only null or empty is rejected here; a path without the FDT DTMS folder pair fails
            // later in GetRelativeDtmRootPath and arrives wrapped in FdtOperationFailedException.
            if(String.IsNullOrEmpty(dtmRootPath))
            {
                throw new ArgumentException("The 'dtmRootPath' can't be null or empty.", "dtmRootPath");
            }

            Initialize(dtmRootPath, dtmSystemTag);
        }

        /// <summary>
        /// Passes false, so the finalizer leaves the StreamLocker alone; that object has its own
        /// finalizer.
        /// </summary>
        ~BusMappingLogger()
        {
            Dispose(false);
        }
        #endregion

        #region IBusMappingLogger methods

        public virtual void LogParametersToRead(
            ReadOnlyCollection<ParameterData> parameters)
        {
            // Parameter lists are logged only when the level is exactly Debug, whereas error,
            // warning and info messages compare the level by enum order.
            if (LogConfiguration.LoggingLevel != LogLevel.Debug)
            {
                return;
            }

            // The timestamp is taken on the caller thread, so it records when the call happened,
            // not when the worker writes the message.
            var logMessage = new ParametersLogMessage(DtmSystemTag, DateTime.Now,
                parameters, ParametersLogMessage.ParameterOperationType.Read);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogParametersToWrite(
            ReadOnlyCollection<ParameterData> parameters)
        {
            if (LogConfiguration.LoggingLevel != LogLevel.Debug)
            {
                return;
            }

            var logMessage = new ParametersLogMessage(DtmSystemTag, DateTime.Now,
                parameters, ParametersLogMessage.ParameterOperationType.Write);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogTransactionRequests(
            ReadOnlyCollection<TransactionRequest> transactionRequests)
        {
            if (LogConfiguration.LoggingLevel != LogLevel.Debug)
            {
                return;
            }

            var logMessage = new TransactionRequestsLogMessage(DtmSystemTag, DateTime.Now, transactionRequests);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogTransactionResponses(
            ReadOnlyCollection<TransactionResponse> transactionResponses,
            ReadOnlyCollection<TransactionRequest> correspondingTransactionRequests)
        {
            if (LogConfiguration.LoggingLevel != LogLevel.Debug)
            {
                return;
            }

            // Each response is paired with its request before queueing, so the worker never needs
            // the request list.
            var transactionDataCollection = CreateTransactionDataCollection(
                transactionResponses, correspondingTransactionRequests);

            var logMessage = new TransactionResponsesLogMessage(DtmSystemTag, DateTime.Now, transactionDataCollection);
            EqueueLogMessage(logMessage);
        }
        public virtual void LogError(string errorMessage)
        {
            // Kept when the configured level is not below LogLevel.Error in enum order; otherwise
            // the call returns before anything is formatted or allocated.
            if (LogConfiguration.LoggingLevel < LogLevel.Error)
            {
                return;
            }

            var logMessage = new ErrorLogMessage(DtmSystemTag, DateTime.Now, errorMessage);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogError(Exception exception)
        {
            if (LogConfiguration.LoggingLevel < LogLevel.Error)
            {
                return;
            }

            var logMessage = new ErrorLogMessage(DtmSystemTag, DateTime.Now, exception);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogError(string messageFormat, object[] args)
        {
            if (LogConfiguration.LoggingLevel < LogLevel.Error)
            {
                return;
            }

            // Formatting runs on the caller thread before queueing, so a bad format string or too
            // few arguments throws FormatException to the caller instead of being swallowed by the
            // worker.
            string errorMessage = String.Format(
                CultureInfo.InvariantCulture, messageFormat, args);
            var logMessage = new ErrorLogMessage(DtmSystemTag, DateTime.Now, errorMessage);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogWarning(string errorMessage)
        {
            if (LogConfiguration.LoggingLevel < LogLevel.Warning)
            {
                return;
            }

            // Warnings are written as ErrorLogMessage, the same message type as errors; here they
            // differ from errors only in the level check above.
            var logMessage = new ErrorLogMessage(DtmSystemTag, DateTime.Now, errorMessage);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogWarning(Exception exception)
        {
            if (LogConfiguration.LoggingLevel < LogLevel.Warning)
            {
                return;
            }

            var logMessage = new ErrorLogMessage(DtmSystemTag, DateTime.Now, exception);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogWarning(string messageFormat, object[] args)
        {
            if (LogConfiguration.LoggingLevel < LogLevel.Warning)
            {
                return;
            }

            string errorMessage = String.Format(
                CultureInfo.InvariantCulture, messageFormat, args);
            var logMessage = new ErrorLogMessage(DtmSystemTag, DateTime.Now, errorMessage);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogInfo(string message)
        {
            if (LogConfiguration.LoggingLevel < LogLevel.Info)
            {
                return;
            }

            var logMessage = new NormalLogMessage(DtmSystemTag, DateTime.Now, message);
            EqueueLogMessage(logMessage);
        }

        public virtual void LogInfo(string messageFormat, object[] args)
        {
            if (LogConfiguration.LoggingLevel < LogLevel.Info)
            {
                return;
            }

            string message = String.Format(
                CultureInfo.InvariantCulture, messageFormat, args);
            var logMessage = new NormalLogMessage(DtmSystemTag, DateTime.Now, message);
            EqueueLogMessage(logMessage);
        }

        #region Disposable : http://msdn.microsoft.com/en-us/library/fs2xkftw.aspx

        /// <summary>
        /// Releases all resources used by the current instance.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed before disposing, so the finalizer will not run for an
            // explicitly disposed instance.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Disposes of unmanaged objects in this class
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated call returns here, so Dispose may be called more than once.
            if (_disposed) return;

            // The StreamLocker is disposed only on the explicit path. Because the field becomes
            // null, later messages fail inside the worker's catch and are dropped.
            if (disposing)
            {
                if (_streamLocker != null)
                {
                    _streamLocker.Dispose();
                    _streamLocker = null;
                }
            }

            _disposed = true;
        }

        #endregion
        #endregion

        /// <summary>
        /// Each Log method ends here after its level check: the message is queued under the lock,
        /// then TriggerLogMessagesProcessing decides whether a worker is needed, so the caller
        /// never waits for file I/O.
        /// </summary>
        protected void EqueueLogMessage(LogMessage logMessage)
        {
            lock (_lockObj)
            {
                _logMessages.Enqueue(logMessage);
            }

            TriggerLogMessagesProcessing();
        }

        /// <summary>
        /// Builds one TransactionData per response, in response order. Example: responses with Ids
        /// 1 and 3 and requests with Ids 1, 2, 1 give (1, first request 1) and (3, default), since
        /// FirstOrDefault takes the first match and returns the default when none matches. Each
        /// response scans the request sequence again.
        /// </summary>
        protected ReadOnlyCollection<TransactionData> CreateTransactionDataCollection(
            IEnumerable<TransactionResponse> transactionResponses,
            IEnumerable<TransactionRequest> correspondingTransactionRequests)
        {
            var transactionDataList = new List<TransactionData>();

            foreach (var transactionResponse in transactionResponses)
            {
                var corresponding = correspondingTransactionRequests.
                    FirstOrDefault(request => request.Id == transactionResponse.Id);
                transactionDataList.Add(new TransactionData(transactionResponse, corresponding));
            }

            return transactionDataList.AsReadOnly();
        }
        #region Initialization

        /// <summary>
        /// Order matters: the configuration path is needed to read the limits and to find the log
        /// folder, and the log file path must be known before the StreamLocker is built. Any
        /// failure is rethrown as FdtOperationFailedException with the cause as inner exception.
        /// </summary>
        private void Initialize(string dtmRootPath, Guid dtmSystemTag)
        {
            _dtmSystemTag = dtmSystemTag;

            try
            {
                LogConfigFilePath = GetConfigFile(dtmRootPath);

                LogConfiguration = GetLogConfiguration(LogConfigFilePath);

                // A configured count or size of zero or less is replaced by the defaults, so the
                // rotation and pruning checks start from positive limits.
                if (LogConfiguration.MaximumFileQuantity <= 0)
                {
                    LogConfiguration.MaximumFileQuantity = DefaultFileQuantity;
                }

                if (LogConfiguration.MaximumFileSize <= 0)
                {
                    LogConfiguration.MaximumFileSize = DefaultFileSize;
                }

                InitializeLogFilePath();

                _streamLocker = new StreamLocker(LogFilePath);
            }
            catch(Exception ex)
            {
                throw new Fdt.FdtOperationFailedException("Failed to initialize BusMappingLogger.",
                    ex);
            }
        }

        /// <summary>
        /// Continues the existing log file with the latest creation time, so a restart appends to
        /// the same file; the size check before the first write rotates it if it is already too
        /// large. With no log file in the folder, a new name is built from the current ticks.
        /// </summary>
        private void InitializeLogFilePath()
        {
            var allFilesInDirectory = Directory.GetFiles(GetLogFileDirectory());
            long latestFileCreationTime = 0L;
            string latestLogFileName = String.Empty;
            foreach (var file in allFilesInDirectory)
            {
                if (Regex.IsMatch(file, LogFileNamePrefix))
                {
                    long creationTime = LogCreationTime(file);
                    // Strictly greater, so among files with equal creation times the first one
                    // listed wins.
                    if (creationTime > latestFileCreationTime)
                    {
                        latestFileCreationTime = creationTime;
                        latestLogFileName = file;
                    }
                }
            }

            LogFilePath = (latestLogFileName == String.Empty) ?
                Path.Combine(GetLogFileDirectory(), LogFileNamePrefix + DateTime.Now.Ticks + ".xml") :
                latestLogFileName;
        }

        /// <summary>
        /// Get the log configuration file name.
        /// </summary>
        /// <param name="dtmRootPath">dtmMANAGER root path.</param>
        private string GetConfigFile(string dtmRootPath)
        {
            // Example: a root of C:\FDT\DTMS\DTM1 gives FDT\DTMS\DTM1.
            string relativeDtmRootPath = GetRelativeDtmRootPath(dtmRootPath);

            string logConfigFilePathShared =
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        relativeDtmRootPath);
            logConfigFilePathShared = Path.Combine(logConfigFilePathShared,
                    LogConfigFileName);
            
            // Search the log configuration file in current user's temporary folder first
            string correctDtmRootPrefix = GetCorrrectDtmRootPrefix(relativeDtmRootPath);
            
            // First candidate is the temp folder plus only the FDT DTMS pair plus the config name;
            // if that file exists, it serves every root path and wins over the per-root file.
            var tempFilePath = Path.Combine(Path.Combine(Path.GetTempPath(), 
                correctDtmRootPrefix), LogConfigFileName);
            
            string logConfigFilePathLocal;
            try
            {
                if (File.Exists(tempFilePath))
                {
                    // Found in user's temporary folder
                    logConfigFilePathLocal = tempFilePath;
                }
                else
                {
                    // Second candidate is the temp folder plus the whole relative root, e.g.
                    // ...\FDT\DTMS\DTM1. When missing, it is copied from the common application
                    // data folder if a file exists there, and otherwise written with defaults.
                    string logConfigDirLocal = Path.Combine(Path.GetTempPath(), 
                        relativeDtmRootPath);
                    logConfigFilePathLocal = Path.Combine(logConfigDirLocal,
                        LogConfigFileName);
                    
                    if (!File.Exists(logConfigFilePathLocal))
                    {
                        if(!Directory.Exists(logConfigDirLocal))
                        {
                            Directory.CreateDirectory(logConfigDirLocal);
                        }

                        //Use shared configuration file to create user local configuration
                        //file if it exists but not created configuration file from default
                        //configurations.
                        if (File.Exists(logConfigFilePathShared))
                        {
                            // Copy does not overwrite; the target was just found missing, so it
                            // throws if another process created it in between, and that surfaces
                            // as FdtOperationFailedException.
                            File.Copy(logConfigFilePathShared, logConfigFilePathLocal);
                        }
                        else
                        {
                            // not found in user's temporary folder
                            // Nor found in shared application data folder
                            // Create a new configuration file in user's temporary folder
                            CreateDefaultLogConfiguration(logConfigFilePathLocal);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Fdt.FdtOperationFailedException("Can't get BusMapping log config file.",
                    ex);
            }

            // On return the file at this path has been found, copied or created, and its folder
            // becomes the log folder.
            return logConfigFilePathLocal;
        }
        
        /// <summary>
        /// Get the path of dtmMANAGER system started with dtmMANAGER
        /// installation folder name.
        /// For example: The path "C:\FDT\DTMS\DTM1\Configuration.xml" returns 
        /// "FDT\DTMS\DTM1\Configuration.xml".
        /// </summary>
        /// <param name="dtmRootPath">dtmMANAGER root path.</param>
        /// <returns></returns>
        private string GetRelativeDtmRootPath(string dtmRootPath)
        {
            // The result keeps this upper-case form, so the temp folders built from it get
            // upper-case names.
            string upperedDtmRootPath = dtmRootPath.ToUpper(CultureInfo.InvariantCulture);
            int startIndex = upperedDtmRootPath.IndexOf(DtmRootPrefix, StringComparison.OrdinalIgnoreCase);
            
            // An index of zero counts as not found, so the folder pair must be preceded by at
            // least one character, such as a drive.
            if (startIndex <= 0)
            {
                // Try finding root path start with alternative directory separator
                startIndex = upperedDtmRootPath.IndexOf(AlternativeDtmRootPrefix, StringComparison.OrdinalIgnoreCase);
            }

            if (startIndex <= 0)
            {
                throw new ArgumentException(
                    String.Format(CultureInfo.InvariantCulture,
                    "Invalid DTM root path, the root path should contain folder {0} which is specified by FDT specification.",
                    DtmRootPrefix), "dtmRootPath");
            }

            upperedDtmRootPath = upperedDtmRootPath.Substring(startIndex);
            return upperedDtmRootPath;
        }

        private string GetCorrrectDtmRootPrefix(string relativeDtmRootPath)
        {
            // Takes the first DtmRootPrefix.Length characters, which keeps whichever separator the
            // root path used; both prefixes have the same length.
            return relativeDtmRootPath.Substring(0, DtmRootPrefix.Length);
        }

        /// <summary>
        /// Create default log configuration file.
        /// </summary>
        /// <param name="configFile"></param>
        private void CreateDefaultLogConfiguration(string configFile)
        {
            // Default log config file sets log level to none.
            var logConfig =
                new BusMappingLogConfiguration
                    {
                        LoggingLevel = LogLevel.None
                    };
            // OpenOrCreate does not truncate, but the only caller gets here only when the file is
            // missing. The content is indented XML encoded with Encoding.Unicode.
            using (FileStream logConfigWriter = new FileStream(configFile,
                FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            using (XmlTextWriter writer = new XmlTextWriter(logConfigWriter, Encoding.Unicode)
                {
                   Formatting = Formatting.Indented
                })
            {
                var logConfigSerializer =
                    new DataContractSerializer(typeof(BusMappingLogConfiguration));
                logConfigSerializer.WriteObject(writer, logConfig);
            }
        }
        
        /// <summary>
        /// Get log configuration.
        /// </summary>
        /// <param name="configFile"></param>
        private BusMappingLogConfiguration GetLogConfiguration(string configFile)
        {
            BusMappingLogConfiguration logConfig;
            // Read with DataContractSerializer, the serializer that writes the defaults;
            // FileShare.Read lets other instances read the file at the same time. A malformed file
            // throws and fails construction.
            using (var logConfigReader = new FileStream(configFile,
                FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = XmlReader.Create(logConfigReader))
            {
                var logConfigSerializer =
                    new DataContractSerializer(typeof (BusMappingLogConfiguration));
                logConfig = (BusMappingLogConfiguration) logConfigSerializer.ReadObject(reader);
            }
            return logConfig;
        }
        #endregion

        #region Log file operations

        /// <summary>
        /// Process log messages if present in queue.
        /// </summary>
        private void TriggerLogMessagesProcessing()
        {
            // This check is only a shortcut. If a race queues several workers, ProcessLogMessages
            // rechecks the flag under the lock so only one of them drains.
            lock (_lockObj)
            {
                if (_logMessages.Count == 0 || _processingLogMessage == true)
                {
                    return;
                }
            }

            // The drain runs on a pool thread, so messages are written in queue order but only
            // after the Log call has returned.
            ThreadPool.QueueUserWorkItem(state =>
            {
                ProcessLogMessages();
            });
        }

        /// <summary>
        /// Process log messages in queue. Mark a flag indicating so first.
        /// </summary>
        private void ProcessLogMessages()
        {
            // Claims the flag; a second worker started by a race returns here without touching the
            // queue.
            lock (_lockObj)
            {
                if (_processingLogMessage == true)
                {
                    return;
                }

                _processingLogMessage = true;
            }

            while (true)
            {
                LogMessage logMessage;
                lock (_lockObj)
                {
                    // Emptiness is checked and the flag cleared under the same lock that Enqueue
                    // uses. A message queued before this point is drained by this loop, and one
                    // queued after it finds the flag false and starts a new worker.
                    if (_logMessages.Count == 0)
                    {
                        _processingLogMessage = false;
                        break;
                    }

                    logMessage = _logMessages.Dequeue();
                }

                // Snapshot of the field, so the finally block releases the same locker that was
                // used even if Dispose clears the field meanwhile.
                StreamLocker streamLocker = _streamLocker;
                // Any exception from rotation, the mutex or the write drops only this message; the
                // loop goes on with the next one.
                try
                {
                    // Rotation and pruning run before every write, so limits act lazily: a file is
                    // replaced only after it has already gone over the size.
                    ControlLogFileSize();

                    ControlLogFileQuantity();

                    Stream fileStream = streamLocker.AcquireLock();
                    logMessage.Log(fileStream);
                }
                catch (Exception)
                {
                    // Shield exceptions during processing log messages.
                }
                finally
                {
                    if (streamLocker != null)
                    {
                        streamLocker.ReleaseLock();
                    }
                }
            }
        }

        /// <summary>
        /// Control log file size.
        /// </summary>
        private void ControlLogFileSize()
        {
            long maximumLogFileSize = LogConfiguration.MaximumFileSize;

            var logFileInfo = new FileInfo(LogFilePath);

            // A missing file counts as size 0. Example with 15240: a 15000-byte file still takes
            // the next message even if that brings it to 17000, and the message after that goes to
            // a new file.
            if ((logFileInfo.Exists ? logFileInfo.Length : 0) > maximumLogFileSize)
            {
                LogFilePath = GenerateNewLogFilePath();
                // The locker closes its open stream under the mutex, and the new file is opened on
                // the next AcquireLock.
                _streamLocker.UpdateUnderlyingFile(LogFilePath);
            }
        }

        /// <summary>
        /// Control log file quantity.
        /// </summary>
        private void ControlLogFileQuantity()
        {
            int maximumLogFileQuantity = LogConfiguration.MaximumFileQuantity;
            List<string> fileNameList = GetLogFilesList();
            // The count includes the file being written. Example with 8: nine files are sorted by
            // creation time and the oldest is removed; one file goes per message, so a larger
            // surplus shrinks by one per write.
            if (fileNameList.Count > maximumLogFileQuantity)
            {
                fileNameList.Sort(
                    (file1, file2) => LogCreationTime(file1).CompareTo(LogCreationTime(file2)));
                DeleteEarlyLogFile(fileNameList);
            }
        }

        /// <summary>
        /// Get existing log files. The return list is not ordered.
        /// </summary>
        private List<string> GetLogFilesList()
        {
            // The folder is scanned again for each message, so files added or removed by other
            // processes are counted too.
            return
                Directory.GetFiles(GetLogFileDirectory()).Where(
                    fileName => Regex.IsMatch(fileName, LogFileNamePrefix)).
                    ToList();
        }

        /// <summary>
        /// Local creation time decides both which file is continued at start and which file is
        /// deleted first.
        /// </summary>
        private long LogCreationTime(string fileName)
        {
            return File.GetCreationTime(fileName).Ticks;
        }

        /// <summary>
        /// Expects the list sorted oldest first and walks it until one file is gone, so a locked
        /// oldest file is skipped and the next oldest is removed instead.
        /// </summary>
        private void DeleteEarlyLogFile(List<string> fileNameList)
        {
            foreach (string fileName in fileNameList)
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception)
                {
                    // Ignore exceptions, deleting one file is enough.
                }

                // File.Delete does not throw for a missing file, so a file already removed by
                // another process also stops the loop.
                if (!File.Exists(fileName))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Generate a new log file path.
        /// </summary>
        private string GenerateNewLogFilePath()
        {
            // Ticks make new names distinct, but ordering uses creation time, not the name.
            string fileName = LogFileNamePrefix + DateTime.Now.Ticks + ".xml";
            return Path.Combine(GetLogFileDirectory(), fileName);
        }

        private string GetLogFileDirectory()
        {
            // Log files live beside the per-user configuration file chosen by GetConfigFile.
            return LogConfigFilePath == String.Empty ?
                String.Empty : Path.GetDirectoryName(LogConfigFilePath);
        }
        #endregion
    }
}
