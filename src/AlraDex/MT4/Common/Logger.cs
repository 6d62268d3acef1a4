/*
 * Appends timestamped lines to a log file in the user's local application data folder and echoes
 * each line to the debug output. Write picks the default file when no name is given. If the file
 * has grown past the size limit, Write deletes it before appending, so the log starts over rather
 * than rotating. Errors from that delete and from the append are swallowed. Clear deletes the file
 * and then logs that it did so.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AlraDex.MT4.Common
{
    public class Logger
    {
        /// <summary>
        /// 20 × 1,048,576 = 20,971,520 bytes. A file only slightly over this is deleted whole at
        /// the next write.
        /// </summary>
        private static int maxLogFileBytes = 1048576 * 20;

        static string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static string _filename = "AlraDex.Common.log";


        public static void Clear(string filename = "")
        {
            var fname = string.IsNullOrEmpty(filename) ? _filename : filename;
            var fullPath = logFolder + "\\" + fname;
            File.Delete(fullPath);
            // The raw filename is passed on, and Write resolves an empty one to the same default,
            // so the marker lands in the file just deleted.
            Write("Log Cleared", filename);
        }

        public static void Write(string lines, string filename = "")
        {
            Debug.WriteLine(lines);
            var fname = string.IsNullOrEmpty(filename) ? _filename : filename;
            var fullPath = logFolder + "\\" + fname;

            if (File.Exists(fullPath))
            {
                var fileInfo = new FileInfo(fullPath);
                var length = fileInfo.Length;
                if (length > maxLogFileBytes)
                {
                    try
                    {
                        File.Delete(fullPath);
                    }
                    catch
                    {
                    }
                }
            }
            try
            {
                StreamWriter file = new StreamWriter(fullPath, true);
                // The StreamWriter opens in append mode and creates the file if it is absent. Each
                // line holds local time, this process's id and the text.
                file.WriteLine(DateTime.Now +  " PID:" + Process.GetCurrentProcess().Id + " "  + lines);
                file.Close();
            }
            catch
            {
            }
        }
    }
}
