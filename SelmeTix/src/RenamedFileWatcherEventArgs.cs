using System;
using System.Linq;

namespace SelmeTix
{
    public class RenamedFileWatcherEventArgs : FileWatcherEventArgs

    {

        // oldFullPath is the full path to the renamed file.  And oldName is

        // a relative path from watch directory to the file that was renamed.

        // If the file was not directly in the watch directory, eg:  FileSystemWatcher

        // is watching C:\windows\system and the file C:\windows\system\config\foo.txt

        // was renamed, then oldName will be "config\foo.txt"



        public Uri OldFullPath { get; private set; }

        public string OldName { get; private set; }

        public RenamedFileWatcherEventArgs(System.IO.WatcherChangeTypes changeType, Uri fullPath, string name, Uri oldFullPath, string oldName)

            : base(changeType, fullPath, name)

        {

            // The new path and name go to the base constructor. The old ones are kept here as
            // given, without checks, and can only be set at construction.
            OldFullPath = oldFullPath;

            OldName = oldName;

        }



    }//RenamedFileWatcherEventArgs

}
