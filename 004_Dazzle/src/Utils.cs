using System;

namespace Dazzle
{
    public static class Utils
    {
        /// <summary>
        /// Replaces each %NAME% with that environment variable's value; unknown names are kept.
        /// </summary>
        public static string ExpandEnvironmentVariables(string path)
        {
            return Environment.ExpandEnvironmentVariables(path);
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
