// Stand-in for the maker's ZHWYKJ.Tool.LogFile, which can't be had here: appends errors to
// ErrorLog.txt in the application's base folder.
using System;
using System.IO;

namespace ZHWYKJ.Tool
{
    public class LogFile
    {
        private static readonly object _lock = new object();

        public static void AddErrorLog(Exception ex)
        {
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex + Environment.NewLine);
            }
        }
    }
}
