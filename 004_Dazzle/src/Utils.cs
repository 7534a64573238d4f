using System;
using System.IO;

namespace Dazzle
{
    public static class Utils
    {
        /// <summary>
        /// Replaces each %NAME% with that environment variable's value; unknown names are kept.
        /// The Windows-style separators are given as this system's (the same on Windows).
        /// </summary>
        public static string ExpandEnvironmentVariables(string path)
        {
            return Environment.ExpandEnvironmentVariables(path).Replace('\\', Path.DirectorySeparatorChar);
        }

        public static string GetAllUsersStartMenuDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
        }

        public static string GetAllUsersProgramsDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
        }

        public static string GetCurrentUserStartMenuDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
        }

        public static string GetCurrentUserProgramsDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        }
    }
}
