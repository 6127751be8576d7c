using System;
using System.IO;

namespace QuavaVex
{
    internal static class DirEx
    {
        /// <summary>
        /// The program's folder, ending with a directory separator.
        /// </summary>
        public static string CurrentDir()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Creates the folder when it is missing; an empty name is the current folder.
        /// </summary>
        public static void CreateDir(string dir)
        {
            if (!dir.IsNullOrEmpty() && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }
    }
}
