/*
 * A file deleter that leaves every hook empty, so deletions, errors and missing files produce no
 * output and are reported only through Delete's return value.
 */
using System;

namespace PriraTor.IO
{
    public class QuietSafeFileDeleter : SafeFileDeleter
    {
        protected override void OnDeleting(string path)
        {
        }

        protected override void OnError(Exception ex, string path)
        {
        }

        protected override void OnMissing(string path)
        {
        }
    }
}
