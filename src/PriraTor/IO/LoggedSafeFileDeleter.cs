using Microsoft.Extensions.Logging;
using System;

namespace PriraTor.IO
{
    /// <summary>
    /// Deleter that logs the start of each deletion at debug level and any failure at error level;
    /// a missing file is treated as success and is not logged.
    /// </summary>
    public class LoggedSafeFileDeleter : SafeFileDeleter
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Safely try to delete a file will log some information like successful file deletions and errors that may occur during deletion. 
        /// If input file does not exist anymore still returns true (success) status.
        /// </summary>
        /// <param name="logger"></param>
        public LoggedSafeFileDeleter(ILogger logger)
        {
            _logger = logger;
        }

        protected override void OnDeleting(string path)
        {
            _logger.LogDebug($"Deleting file '{path}'");
        }

        protected override void OnError(Exception ex, string path)
        {
            // The exception is passed as a structured argument rather than as the exception
            // parameter, so it is rendered through the message template.
            _logger.LogError("{ex}", ex);
        }

        /// <summary>
        /// Deliberately empty: a file that is already gone counts as deleted and needs no log
        /// entry.
        /// </summary>
        protected override void OnMissing(string path)
        {
        }
    }
}
