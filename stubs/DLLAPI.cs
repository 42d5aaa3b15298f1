// Stand-in for the kernel32 WaitNamedPipe import, which Linux lacks. Like the real call when no
// instance of the pipe exists, it answers at once: true when a server instance of the pipe exists.
// On Linux .NET's NamedPipeServerStream listens on a Unix socket at the temp path + "CoreFxPipe_" + name.
using System.IO;

namespace libUtilCommon
{
    static class DLLAPI
    {
        private const string PipePrefix = @"\\.\pipe\";

        public static bool WaitNamedPipe(string name, int timeout)
        {
            string pipeName = name.StartsWith(PipePrefix) ? name.Substring(PipePrefix.Length) : name;
            return File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName));
        }
    }
}
