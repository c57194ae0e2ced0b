// Stand-in for the host's file library (Sysatro.Dorvoza.FileLib): FileExt reads a text file whole.
using System.IO;

namespace Sysatro.Dorvoza.FileLib
{
    public static class FileExt
    {
        public static string ReadFile(string path) { return File.ReadAllText(path); }
    }
}
