// Stands in for SimpleDiskUtils (DiskUtils): the drives are the subfolders of the folder named by
// the environment variable DRIVES_ROOT (default /media), so a watch is a folder there.
using System;
using System.IO;
using System.Linq;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        /// <summary>
        /// Full paths of the subfolders of DRIVES_ROOT, each ending in '/', sorted; none when the
        /// folder does not exist.
        /// </summary>
        public static string[] GetDriveNames()
        {
            string root = Environment.GetEnvironmentVariable("DRIVES_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = "/media";
            }
            if (!Directory.Exists(root))
            {
                return new string[0];
            }
            return Directory.GetDirectories(root)
                .OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => Path.GetFullPath(d).TrimEnd('/') + "/")
                .ToArray();
        }
    }
}
