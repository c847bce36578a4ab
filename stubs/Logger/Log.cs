/*
 * Stand-in for the outside logging library Logger_.NET_, which no package registry serves. It has
 * only the members the services call. Each call appends one timestamped line with the level, the
 * title and the object to a dated file under LogPath, named after the product; a new file starts
 * with a line naming the product, its version and its vendor.
 */
using System;
using System.IO;
using System.Text.Json;

namespace Logger_.NET_
{
    public class Log
    {
        /// <summary>
        /// One lock for every instance, since services of one kind share a folder and a file.
        /// </summary>
        private static readonly object fileLock = new object();

        public string Product { get; set; }
        public string AppVersion { get; set; }
        public string Vendor { get; set; }
        public string LogPath { get; set; }

        public void Info(string title, object data)
        {
            Info(title, data, false);
        }

        public void Info(string title, object data, bool toConsole)
        {
            // A string goes in as itself, anything else as JSON.
            Write("INFO", title, data as string ?? JsonSerializer.Serialize(data), toConsole);
        }

        public void Error(string title, Exception ex)
        {
            Error(title, ex, false);
        }

        public void Error(string title, Exception ex, bool toConsole)
        {
            // ToString carries the type, the message and the stack.
            Write("ERROR", title, ex?.ToString(), toConsole);
        }

        private void Write(string level, string title, string text, bool toConsole)
        {
            string line = String.Concat(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), " [", level, "] ", title, ": ", text);
            string file = Path.Combine(LogPath, String.Concat(Product, " ", DateTime.Now.ToString("yyyy-MM-dd"), ".log"));

            lock (fileLock)
            {
                Directory.CreateDirectory(LogPath);

                if (!File.Exists(file))
                {
                    File.AppendAllText(file, String.Concat("# ", Product, " ", AppVersion, " by ", Vendor, Environment.NewLine));
                }

                File.AppendAllText(file, line + Environment.NewLine);
            }

            if (toConsole)
            {
                Console.WriteLine(line);
            }
        }
    }
}
