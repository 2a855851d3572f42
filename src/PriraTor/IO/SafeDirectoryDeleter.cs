using System;
using System.IO;

namespace PriraTor.IO
{
    /// <summary>
    /// Subclasses decide how deletions and failures are reported. A directory that is missing or
    /// cannot be deleted returns false.
    /// </summary>
    public abstract class SafeDirectoryDeleter
    {
        protected abstract void OnDeleting(string path);
        protected abstract void OnError(Exception ex, string path);

        public bool Delete(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // Change to a different directory first so the directory being deleted isn't the current working directory
                    // which would prevent it from being deleted
                    if (PathUtil.AreEqual(Directory.GetCurrentDirectory(), path))
                        Directory.SetCurrentDirectory(Path.GetDirectoryName(path));

                    OnDeleting(path);
                    // The delete is recursive, so all contents are removed as well.
                    Directory.Delete(path, true);
                    return true;
                }
            }
            catch (Exception ex)
            {
                OnError(ex, path);
            }
            return false;
        }
    }
}
