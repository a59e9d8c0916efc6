/*
 * Downloads a file from a web address to a local path given on the command line. If the saved name
 * ends in .zip and the optional third argument isn't "false", it then runs a script through
 * cscript. Exit code 255 means too few arguments, 1 a failed download and 2 a failed unzip step.
 */
using System;
using System.Net;
using System.IO;
using System.Diagnostics;

namespace wget
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("WGET for Dordalix");
                Console.WriteLine("By SOLNOVEL LorsaZo - October 2012");
                Console.WriteLine("WGET arg1 arg2 [true|false]");
                Console.WriteLine("arg1 : The internet http address of the file to download");
                Console.WriteLine("arg2 : Th name of the localfile");
                Console.WriteLine("if arg3 = true (default value), unzip the file if it is a compressed file");
                Console.WriteLine("");

                System.Environment.Exit(255);
                return;
            }

            // Get arguments
            bool unzip = true;
            string internetFile = args[0];
            string localFile = args[1];
            if (args.Length >= 3)
            {
                // Only "false", in any case and with surrounding spaces trimmed, turns unzipping
                // off; values such as "no" or "0" leave it on.
                if (args[2].ToLower().Trim() == "false")
                    unzip = false;
            }

            // Download
            WebClient webClient = new WebClient();
            try
            {
                webClient.DownloadFile(internetFile, localFile);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception launched in wget download...");
                Console.WriteLine("Message : " + e.Message);
                // Exiting here ends the process, so the unzip step never runs after a failed
                // download.
                System.Environment.Exit(1);
            }


            if (unzip)
            {
                string extension = Path.GetExtension(localFile);
                // The comparison ignores case, so "data.ZIP" is unzipped, while "data.tar.gz"
                // yields ".gz" and only prints the message.
                if (extension.ToLower() == ".zip")
                {
                    Unzip(localFile);
                }
                else
                {
                    Console.WriteLine("Unzip file is requested, but this file is nor a zip file");
                }
            }

        }
        private static void Unzip(string filename)
        {
            try
            {
                string foldername = Path.GetFileNameWithoutExtension(filename);

                // unzip
                string exe = System.Environment.ExpandEnvironmentVariables("%systemroot%\\system32\\cscript.exe");
                // Both the script path and the folder argument come from the current directory,
                // not from the file's own directory. For "out\data.zip", the script gets
                // CurrentDirectory\data.
                string parameters = "\"" + System.Environment.CurrentDirectory + "\\dounzip.vbs\" \"" + System.Environment.CurrentDirectory + "\\" + foldername + "\"";

                // Start the child process.
                ProcessStartInfo startInfo = new ProcessStartInfo(exe, parameters);
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                Process p = Process.Start(startInfo);
                // Waiting here makes Main return only after the script has finished.
                p.WaitForExit();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception launched in wget unzip method...");
                Console.WriteLine("Message : " + e.Message);
                System.Environment.Exit(2);
            }
        }
    }
}
