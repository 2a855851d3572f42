/*
 * File deleter whose hooks log each file about to be deleted at information level, log a failure's
 * exception at error level, and stay silent when a file is missing.
 */
using Microsoft.Extensions.Logging;
using System;

namespace PriraTor.IO
{
    public class InformationLoggedSafeFileDeleter : SafeFileDeleter
    {
        private readonly ILogger _logger;

        public InformationLoggedSafeFileDeleter(ILogger logger)
        {
            _logger = logger;
        }

        protected override void OnDeleting(string path) => _logger.LogInformation($"Deleting file '{path}'");

        protected override void OnError(Exception ex, string path) => _logger.LogError("{ex}", ex);

        protected override void OnMissing(string path) { }
    }
}
