// Stands in for the ZetaLongPaths package (not served here): thin wrappers over System.IO
// with the members the program uses.
using System.IO;
using System.Linq;

namespace ZetaLongPaths
{
    /// <summary>
    /// Paths go through plain System.IO here, whereas ZetaLongPaths calls the Windows API itself to
    /// handle paths beyond MAX_PATH.
    /// </summary>
    public class ZlpDirectoryInfo(string path)
    {
        public string FullName { get; } = Path.GetFullPath(path);

        public bool Exists => Directory.Exists(FullName);

        public ZlpDirectoryInfo Parent => new(new DirectoryInfo(FullName).Parent.FullName);

        public ZlpFileInfo[] GetFiles(string pattern, SearchOption searchOption) =>
            Directory.GetFiles(FullName, pattern, searchOption).Select(f => new ZlpFileInfo(f)).ToArray();

        public void MoveTo(ZlpDirectoryInfo destination) => Directory.Move(FullName, destination.FullName);
    }

    public class ZlpFileInfo(string path)
    {
        public string FullName { get; } = Path.GetFullPath(path);
    }

    public static class ZlpPathHelper
    {
        public static ZlpDirectoryInfo CombineDirectory(string path1, string path2) => new(Path.Combine(path1, path2));
    }
}
