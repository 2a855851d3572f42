/*
 * Lists the subdirectories below a directory depth-first, each directory followed by its own
 * descendants, down to a set depth. A negative depth means no limit. A directory that disappears
 * while it is being listed ends that listing quietly, but other failures are rethrown.
 */
using System.Collections.Generic;
using System.IO;

namespace PriraTor.IO.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Iterates child paths until reaching the specified child level
        /// </summary>
        /// <param name="max_child_level">The maximum depth of child paths to return. E.g. 1 would stop after returning child directories, and further child directories are not returned.</param>
        /// <returns></returns>
        public static IEnumerable<DirectoryInfo> EnumerateDirectories(this DirectoryInfo directory, int max_child_level)
        {
            // Depth 0 yields nothing. For example, depth 2 yields the children, then recurses with
            // 1 to yield the grandchildren, and that call recurses with 0, which stops.
            if (max_child_level == 0)
                yield break;

            // A negative depth stays at -1 at every level, so the recursion never reaches 0 and
            // never stops on depth.
            var child_max_child_level = max_child_level > 0 ? max_child_level - 1 : -1;
            var directories = directory.EnumerateDirectories();
            // The enumerator is driven by hand because C# forbids a yield return inside a try
            // block that has a catch, and the lazy listing throws from MoveNext.
            using (var enumerator = directories.GetEnumerator())
            {
                var more = true;
                while (more)
                {
                    try
                    {
                        more = enumerator.MoveNext();
                    }
                    catch
                    {
                        // If the directory was deleted during listing, this is treated as the end
                        // of its children; if it still exists, the error is genuine and is
                        // rethrown.
                        if (Directory.Exists(directory.FullName))
                            throw;
                        more = false;
                    }

                    if (more)
                    {
                        var sub_directory = enumerator.Current;
                        yield return sub_directory;

                        // The recursion uses the reduced depth and yields the nested directories
                        // after this child, in pre-order.
                        var sub_directories = sub_directory.EnumerateDirectories(child_max_child_level);
                        using (var child_enumerator = sub_directories.GetEnumerator())
                        {
                            var child_more = true;
                            while (child_more)
                            {
                                try
                                {
                                    child_more = child_enumerator.MoveNext();
                                }
                                catch
                                {
                                    // The same missing-directory rule applies to the child, so its
                                    // removal ends only its subtree.
                                    if (Directory.Exists(sub_directory.FullName))
                                        throw;
                                    child_more = false;
                                }

                                if (child_more)
                                {
                                    yield return child_enumerator.Current;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
