using System;
using System.IO;

namespace PriraTor.IO
{
    /// <summary>
    /// Subclasses decide how deletions, missing files and failures are reported; Delete itself
    /// never throws.
    /// </summary>
    public abstract class SafeFileDeleter
    {
        protected abstract void OnDeleting(string path);
        protected abstract void OnError(Exception ex, string path);
        protected abstract void OnMissing(string path);


        /// <summary>
        /// Safely try to delete a file, including to ignore if the file cannot be deleted.
        /// If input file does not exist anymore still returns true (success) status.
        /// </summary>
        /// <param name="path">The path to the file to delete</param>
        /// <returns>True if the file was able to be successfully deleted, else False</returns>
        public bool Delete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    OnDeleting(path);
                    File.Delete(path);
                }
                else
                    OnMissing(path);

                return true;
            }
            catch (FileNotFoundException)
            {
                // The file may disappear between the existence check and the delete; this is also
                // treated as already deleted.
                OnMissing(path);
                return true;
            }
            catch (Exception ex)
            {
                // Errors such as access denied or a locked file are reported and return false
                // instead of throwing.
                OnError(ex, path);
                return false;
            }
        }
    }
}
