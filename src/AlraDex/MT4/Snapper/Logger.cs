/*
 * Appends timestamped lines, tagged with the process id, to a log file in the user's local
 * application data folder, and echoes them to the debug output. A file over 20 MB is deleted
 * before the next write so logging restarts from empty. Errors from that delete and from the write
 * are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;

namespace AlraDex.MT4.Snapper
{
    public class Logger
    {
        private static int maxLogFileBytes = 20*1024*1024; //20MB
        private static string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        static string _filename = "AlraDex.Snapper.log";

        public static void Clear(string filename = "")
        {
            var fileToClear = String.IsNullOrEmpty(filename) ? _filename : filename;

            string filePath = logFolder + "\\" + fileToClear;
            File.Delete(filePath);
            // Passes the caller's argument, so an empty name again falls back to the default file.
            Write("Log Cleared", filename);
        }

        public static void Write(string lines, string filename = "")
        {
            Debug.WriteLine(lines);

            var fileToLogTo = String.IsNullOrEmpty(filename) ? _filename : filename;

            string filePath = logFolder + "\\" + fileToLogTo;
            if (File.Exists(filePath))
            {
                var fileInfo = new FileInfo(filePath);
                var length = fileInfo.Length;

                //log file is bigger than 20MB, delete
                if (length > maxLogFileBytes)
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch { }
                }
            }

            //write lines
            try
            {
                // Opened in append mode for each line and closed right after.
                var sw = new StreamWriter(filePath, true);
                sw.WriteLine(DateTime.Now + " PID:" + Process.GetCurrentProcess().Id + " " + lines);
                sw.Close();
            }
            catch { }
        }
    }
}
