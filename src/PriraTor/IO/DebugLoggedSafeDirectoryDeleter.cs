/*
 * Directory deleter whose hooks log each folder about to be deleted at debug level and log any
 * failure's exception, without its path, at error level.
 */
using Microsoft.Extensions.Logging;
using System;

namespace PriraTor.IO
{
    public class DebugLoggedSafeDirectoryDeleter : SafeDirectoryDeleter
    {
        private readonly ILogger _logger;

        public DebugLoggedSafeDirectoryDeleter(ILogger logger)
        {
            _logger = logger;
        }

        protected override void OnDeleting(string path) => _logger.LogDebug($"Deleting folder '{path}'");

        protected override void OnError(Exception ex, string path) => _logger.LogError("{ex}", ex);
    }
}
