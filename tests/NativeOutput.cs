/*
 * Redirects file descriptor 1 to a temporary file while the action runs, then restores it and
 * returns and deletes what was written.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GarmeLio.Tests
{
    /// <summary>
    /// Captures what the native stand-ins print to standard output (file descriptor 1) while an
    /// action runs.
    /// </summary>
    static class NativeOutput
    {
        [DllImport("libc", SetLastError = true)] static extern int dup(int fd);
        [DllImport("libc", SetLastError = true)] static extern int dup2(int fd, int fd2);
        [DllImport("libc", SetLastError = true)] static extern int close(int fd);

        public static string Capture(Action action)
        {
            string path = Path.GetTempFileName();
            // The duplicate keeps the original output so the finally can restore it and then close
            // the copy, even when the action throws.
            int saved = dup(1);
            using (FileStream file = new FileStream(path, FileMode.Create))
            {
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
                try { action(); }
                finally { dup2(saved, 1); close(saved); }
            }
            // The file is read only after the using block has closed its stream.
            string text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }
    }
}
