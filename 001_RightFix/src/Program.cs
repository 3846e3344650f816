using System;

namespace RightFix
{
    class Program
    {
        static void Main(string[] args)
        {
            string directory = args[0];
            // Embedded quotes are removed so the path can be wrapped in exactly one pair.
            string quotedDirectory = directory.Replace("\"", "");
            // A trailing backslash is doubled so it cannot escape the closing quote when the tool
            // parses its command line.
            if (quotedDirectory.EndsWith("\\"))
            {
                quotedDirectory += "\\";
            }
            // The tool's path has no spaces and stays unquoted, and the log path is quoted: Mono's
            // Process.Start finds no quoted file name and drops the backslashes of unquoted arguments.
            string cmd = "D:\\Skripte\\Tools\\SetACL.exe";
            var p = new System.Diagnostics.ProcessStartInfo(cmd, "-on \"" + quotedDirectory + "\" -ot file -actn rstchldrn -rst \"dacl,sacl\" -log \"D:\\obvoTix\\Logs\\Rechte-Bereinigung\\SetACL.txt\"");
            System.Diagnostics.Process.Start(p);
        }
    }
}
