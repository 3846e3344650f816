/*
 * Finds file and folder paths longer than 260 characters under a start folder and writes them one
 * per line to a log file. It then rebuilds a TreeNode tree from that log for display. scan
 * rewrites the log. read builds the tree and colours each node by whether its depth and location
 * offer a secondary action, are unsupported, or are supported. removeFromLog drops handled
 * entries. Both scan and read reduce the log to distinct lines under D:\MLData, so paths outside
 * that root never reach the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Drawing;

namespace Ordnernamenbereinigung_2._0 {
    class Scan {
        private static string logFile = @"D:\obvoTix\SKTools\Ordnernamen-Bereinigung\Path Too Long.txt";


        public static TreeNode read() {
            // Creates an empty log on first use, so ReadAllLines never meets a missing file.
            if (!File.Exists(logFile)) {
                Directory.CreateDirectory(logFile + "/..");
                FileStream fileStream = File.Create(logFile);
                fileStream.Close();
            }

            reduceLogFile();

            List<string> all = File.ReadAllLines(logFile).Distinct().ToList<string>();

            // Each line is split at backslashes, and each part becomes one tree level. For
            // example, D:\MLData\A gives the parts D:, MLData and A.
            var split = all.Select(p => p.Split('\\').ToList<string>());

            TreeNode root = new TreeNode();
            foreach (List<string> path in split) {
                TreeNode node = root;
                // fullPath builds up the parts with a trailing backslash, for example D:\MLData\
                // after two parts, and feeds the colour rules.
                string fullPath = "";
                foreach (string folder in path) {
                    fullPath = fullPath + folder + @"\";
                    // Children are looked up by their Name key, so paths that share a prefix reuse
                    // the same nodes.
                    int index = node.Nodes.IndexOfKey(folder);
                    if (index != -1) {
                        node = node.Nodes[index];
                    } else {
                        TreeNode newNode = new TreeNode(folder);
                        newNode.Name = folder;
                        node.Nodes.Add(newNode);
                        node = newNode;
                        // A colour is chosen only when a node is created. The unnamed root is
                        // Level 0 and D: is Level 1. For D:\MLData\Tausch\Fach\Ordner, Ordner sits
                        // at Level 5, so it becomes DimGray.
                        if (hasSecondaryAction(newNode.Level, fullPath)) {
                            newNode.ForeColor = Color.DimGray;
                        } else if (!isSupported(newNode.Level, fullPath)) {
                            newNode.ForeColor = Color.Gray;
                        } else {
                            newNode.ForeColor = Color.Black;
                        }
                    }
                }
                // The last part of each logged path is always coloured red, even when the node
                // already existed with another colour.
                node.ForeColor = Color.Red;
            }

            // Returns the first top-level node, which is D: because every kept line starts with
            // D:\MLData. Returns null when the log is empty.
            return root.Nodes.Count == 0 ? null : root.Nodes[0];
        }

        /// <summary>
        /// Hat der Eintrag eine sekundäre Aktion?
        /// </summary>
        /// <param name="level">Ebene im Pfad</param>
        /// <param name="fullPath">der gesamte Pfad</param>
        /// <returns>wenn eine sekundäre Aktion verfügbar ist</returns>
        internal static bool hasSecondaryAction(int level, string fullPath) {
            // The first matching prefix decides. _Projekte is tested before the Klassen pattern
            // and the plain Tausch prefix, because those would also match its paths.
            if (fullPath.StartsWith(@"D:\MLData\Benutzer\Schueler")) {
                return level == 8;
            } else if (fullPath.StartsWith(@"D:\MLData\Benutzer\Lehrer")) {
                return level == 7;
            } else if (fullPath.StartsWith(@"D:\MLData\Tausch\_Projekte")) {
                return level == 5;
            } else if (Regex.IsMatch(fullPath, @"^D:\\MLData\\Tausch\\[^\\]+\\Klassen")) {
                return level == 6;
            } else if (fullPath.StartsWith(@"D:\MLData\Tausch")) {
                return level == 5;
            } else {
                return false;
            }
        }

        /// <summary>
        /// ist der ganze Eintrag unterstützt?
        /// </summary>
        /// <param name="level">Ebene im Pfad</param>
        /// <param name="fullPath">der gesamte Pfad</param>
        /// <returns>wenn die ganze Struktur unterstützt ist</returns>
        internal static bool isSupported(int level, string fullPath) {
            // Uses the same prefixes as hasSecondaryAction. Because read tests the secondary
            // action first, nodes shallower than that level show Gray, the level itself shows
            // DimGray, and deeper nodes show Black.
            if (fullPath.StartsWith(@"D:\MLData\Benutzer\Schueler")) {
                return level > 8;
            } else if (fullPath.StartsWith(@"D:\MLData\Benutzer\Lehrer")) {
                return level > 7;
            } else if (fullPath.StartsWith(@"D:\MLData\Tausch\_Projekte")) {
                return level > 5;
            } else if (Regex.IsMatch(fullPath, @"^D:\\MLData\\Tausch\\[^\\]+\\Klassen")) {
                return level > 6;
            } else if (fullPath.StartsWith(@"D:\MLData\Tausch")) {
                return level > 5;
            } else {
                // For example, in D:\MLData\Other\X the node X is at Level 4, which is above 3, so
                // it counts as supported.
                return level > 3;
            }
        }

        public static void scan(string startPath) {
            Directory.CreateDirectory(logFile + "/..");
            // Empties the log so each scan starts from a clean list, and search then appends to
            // it.
            File.WriteAllText(logFile, "");

            StreamWriter writer = File.AppendText(logFile);
            search(startPath, writer);
            writer.Close();
            // Under Mono the listed paths join their parts with '/', which a Windows path never holds.
            File.WriteAllText(logFile, File.ReadAllText(logFile).Replace('/', '\\'));

            // Drops duplicate lines and any line outside D:\MLData.
            reduceLogFile();
        }

        public static void removeFromLog(string path) {
            List<string> entries = File.ReadAllLines(logFile).ToList<string>();
            // A prefix match removes the given path and every entry beneath it.
            File.WriteAllLines(logFile, entries.Where<string>(l => !l.StartsWith(path)));
        }

        private static void search(string path, StreamWriter writer) {
            try {
                // Files longer than 260 characters are logged directly. Shorter ones are probed by
                // creating a FileInfo, and a PathTooLongException from that also logs the path.
                // Any other exception is ignored.
                foreach (string filePath in Directory.GetFiles(path)) {
                    try {
                        if (filePath.Length > 260) {
                            writer.WriteLine(filePath);
                        } else {
                            FileInfo fileInfo = new FileInfo(filePath);
                        }
                    } catch (PathTooLongException) {
                        writer.WriteLine(filePath);
                    } catch { }
                }
                foreach (string folderPath in Directory.GetDirectories(path)) {
                    // A folder longer than 260 characters is logged without being entered. Any
                    // other folder is searched recursively.
                    if (folderPath.Length > 260) {
                        writer.WriteLine(folderPath);
                    } else {
                        search(folderPath, writer);
                    }
                }
            } catch (PathTooLongException) {
                // If listing this folder throws PathTooLongException, the folder itself is logged.
                // Other failures skip the folder silently.
                writer.WriteLine(path);
            } catch { }
        }

        private static void reduceLogFile() {
            // Distinct keeps the first occurrence of each line in its original order.
            List<string> all = File.ReadAllLines(logFile).Distinct().ToList<string>();
            File.WriteAllLines(logFile, all.Where(l => l.StartsWith(@"D:\MLData")));
        }
    }
}
