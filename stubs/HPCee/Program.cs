// Stand-in for the uploader that CeeManager.launchCeement starts. The real program sends the
// .cee files to the vendor's server, which cannot be reached here. This one takes the same
// files, prints a line for each as it "sends" it, and moves it into a "sent" subfolder.
using System;
using System.IO;

namespace taltaVel.CeeWriter.Stubs
{
    public static class Program
    {
        /// <summary>
        /// Sends the .cee files of the application named by the only argument.
        /// </summary>
        /// <param name="args">The application name.</param>
        /// <returns></returns>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: HPCee <appName>");
                return 1;
            }

            // The folder the library writes .cee files to by default.
            string ceeFolder = Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE") ?? string.Empty,
                "AppData", "Roaming", "mellador", args[0], "cee");
            string[] ceeFiles = Directory.Exists(ceeFolder) ? Directory.GetFiles(ceeFolder, "*.cee") : new string[0];
            if (ceeFiles.Length == 0)
            {
                Console.WriteLine("Nothing to send in " + ceeFolder);
                return 0;
            }

            string sentFolder = Path.Combine(ceeFolder, "sent");
            Directory.CreateDirectory(sentFolder);
            foreach (string ceeFile in ceeFiles)
            {
                string sentFile = Path.Combine(sentFolder, Path.GetFileName(ceeFile));
                Console.WriteLine("Sending " + Path.GetFileName(ceeFile) + " (" + new FileInfo(ceeFile).Length + " bytes)");
                // The name is the content's CRC32, so a file already sent under it is the same.
                File.Delete(sentFile);
                File.Move(ceeFile, sentFile);
            }
            return 0;
        }
    }
}
