using System.IO;
using System.Runtime.InteropServices;

namespace ManicTime.Client.Win.Migrator
{
    /// <summary>A downloaded file carries a Zone.Identifier stream on Windows; there is none elsewhere.</summary>
    public static class FileUnblocker
    {
        private const string ZoneIdentifier = ":Zone.Identifier";
        private const uint InvalidFileAttributes = 0xFFFFFFFF;

        public static bool IsBlocked(string path) =>
            Path.DirectorySeparatorChar == '\\' && GetFileAttributes(path + ZoneIdentifier) != InvalidFileAttributes;

        public static void Unblock(string path) => DeleteFile(path + ZoneIdentifier);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetFileAttributes(string fileName);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeleteFile(string fileName);
    }
}
