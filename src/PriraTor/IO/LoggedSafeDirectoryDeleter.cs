/*
 * Directory deleter whose hooks log each folder about to be deleted at information level and log
 * any failure's exception, not its path, at error level.
 */
using Microsoft.Extensions.Logging;
using System;

namespace PriraTor.IO
{
    public class LoggedSafeDirectoryDeleter : SafeDirectoryDeleter
    {
        private readonly ILogger _logger;

        public LoggedSafeDirectoryDeleter(ILogger logger)
        {
            _logger = logger;
        }

        protected override void OnDeleting(string path) => _logger.LogInformation($"Deleting folder '{path}'");

        protected override void OnError(Exception ex, string path) => _logger.LogError("{ex}", ex);
    }
}
