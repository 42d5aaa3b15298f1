// Stand-in for libLogClient4Net, the maker's logging client, which no package registry serves.
// It only writes each log line to standard error.
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace libLogClient4Net
{
    public static class ofc
    {
        public enum ENetLogLevel
        {
            ERROR_LEVEL,
            ALERT_LEVEL,
            DEBUG_LEVEL,
        }
    }

    public static class OfcDbg
    {
        /// <summary>
        /// Writes one line: level, tag, caller and the formatted message.
        /// </summary>
        public static void DLOGEX(ofc.ENetLogLevel level, string tag, string callerInfo, string format, params object[] args)
        {
            Console.Error.WriteLine("[{0}] {1} {2}: {3}", level, tag, callerInfo, string.Format(format, args));
        }

        /// <summary>
        /// The calling member, file and line.
        /// </summary>
        public static string GetCallerInfo([CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            return string.Format("{0} ({1}:{2})", member, Path.GetFileName(file), line);
        }
    }
}
