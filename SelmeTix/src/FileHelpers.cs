/*
 * Copies the files of one directory tree into another by starting one thread-pool task per file
 * and awaiting them all; CopyDirectory blocks on the async version.
 */
using System.IO;
using System.Threading.Tasks;

namespace SelmeTix
{

    public static class FileHelpers
    {
        private static readonly char[] PathTrim = { '\\', '/' };


        public static async Task CopyDirectoryAsync(string srcDirectory, string destinationDirectory, bool recursive, bool overwrite)
        {
            // Full paths are needed because each file's relative path is cut from its full name by
            // the source path's length.
            srcDirectory = Path.GetFullPath(srcDirectory);
            destinationDirectory = Path.GetFullPath(destinationDirectory);
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            // The destination is created even when the source is missing, and a missing source
            // ends the copy without error.
            if (!Directory.Exists(srcDirectory))
            {
                return;
            }


            var copyTasks = new System.Collections.Generic.List<Task>();
            foreach (var lclFile in Directory.EnumerateFiles(srcDirectory, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                copyTasks.Add(Task.Run(() =>
                {
                    // Source C:\a with file C:\a\sub\f.txt leaves "\sub\f.txt"; trimming the
                    // leading separator stops Path.Combine from treating it as rooted.
                    var destFile = Path.Combine(destinationDirectory, lclFile.Substring(srcDirectory.Length).Trim(PathTrim));
                    var destinationPathForFile = Path.GetDirectoryName(destFile);
                    if (!Directory.Exists(destinationPathForFile))
                    {
                        Directory.CreateDirectory(destinationPathForFile);
                    }

                    // With overwrite false, an existing target makes File.Copy throw, and WhenAll
                    // surfaces that failure.
                    File.Copy(lclFile, destFile, overwrite);
                }));
            }

            await Task.WhenAll(copyTasks).ConfigureAwait(false);
        }

        public static void CopyDirectory(string srcDirectory, string destinationDirectory, bool recursive, bool overwrite)
        {
            // Wait rethrows task failures wrapped in an AggregateException.
            CopyDirectoryAsync(srcDirectory, destinationDirectory, recursive, overwrite).Wait();
        }
    }
}
