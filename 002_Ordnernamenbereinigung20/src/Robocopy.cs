/*
 * Moves and deletes files and folders by starting robocopy as a hidden child process and waiting
 * for it to finish. Every run appends its output to one shared log file. The public methods choose
 * a destination and build the source and destination arguments, and run adds the logging switches.
 * Deletion moves the item into a scratch folder, empties that folder by mirroring an empty folder
 * onto it, and then removes it.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Ordnernamenbereinigung_2._0 {
    class Robocopy {
        private static string logFile = @"D:\obvoTix\SKTools\Ordnernamen-Bereinigung\Robocopy.txt";

        private static void run(string command) {
            // Appending \.. to the log file's path names its parent folder, so this creates the
            // folder that holds the log.
            Directory.CreateDirectory(logFile + @"\..");
            Process p = new Process();
            p.StartInfo.FileName = "robocopy";
            // /log+ appends to the log instead of overwriting it, and /tee also echoes the output
            // to the console. The caller's arguments come first.
            p.StartInfo.Arguments = string.Format("{0} /log+:\"{1}\" /tee", command, logFile);
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
            // This blocks until robocopy exits, so a caller's next step sees the finished move.
            // The exit code is not read.
            p.WaitForExit();
        }

        private static void moveFolder(string upperFolder, string destFolder, string folderName) {
            // Source and destination both end in folderName, so the folder keeps its name under
            // destFolder. /e includes empty subfolders, and /move removes the source after
            // copying.
            run(String.Format("\"{0}\\{2}\" \"{1}\\{2}\" *.* /e /move", upperFolder, destFolder, folderName));
        }

        private static void moveFile(string upperFolder, string destFolder, string fileName) {
            // With a file name after the two folders, robocopy handles only that file, moving it
            // from upperFolder to destFolder.
            run(String.Format("\"{0}\" \"{1}\" \"{2}\" /move", upperFolder, destFolder, fileName));
        }

        public static void cleanFolder(string folder) {
            string empty = @"C:\tmp\empty";
            Directory.CreateDirectory(empty);
            // /mir makes folder match the empty folder, so every entry in it is deleted.
            run(String.Format("\"{0}\" \"{1}\" /mir", empty, folder));
        }

        public static void delete(string upperFolder, string fileOrFolderName, bool isFolder) {
            string dest = @"D:\tmp\ToDelete";
            if (isFolder) {
                moveFolder(upperFolder, dest, fileOrFolderName);
            } else {
                moveFolder(upperFolder, dest, fileOrFolderName);
                moveFile(upperFolder, dest, fileOrFolderName);
            }
            cleanFolder(dest);
            // Runs only after the mirror has emptied dest, then removes the folder itself.
            Directory.Delete(dest, true);
        }

        public static void moveToTooLong(string upperFolder, string fileOrFolderName, string folderPrefix, bool isFolder) {
            // folderPrefix picks a subfolder of the fixed target. For example, the prefix Schueler
            // gives D:\ZuLang\Schueler.
            string dest = @"D:\ZuLang\" + folderPrefix;
            if (isFolder) {
                moveFolder(upperFolder, dest, fileOrFolderName);
            } else {
                moveFolder(upperFolder, dest, fileOrFolderName);
                moveFile(upperFolder, dest, fileOrFolderName);  
            }
        }

        public static void moveOneLevelUp(string upperFolder, string fileOrFolderName, bool isFolder) {
            // The destination is the parent of upperFolder, so the item ends up next to the folder
            // that held it.
            string dest = upperFolder + @"\..";
            if (isFolder) {
                moveFolder(upperFolder, dest, fileOrFolderName);
            } else {
                moveFolder(upperFolder, dest, fileOrFolderName);
                moveFile(upperFolder, dest, fileOrFolderName);
            }
        }   
    }
}
