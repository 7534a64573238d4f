using System;
using System.IO;

namespace Dazzle.Provider
{
    public static class ResourceUtils
    {
        /// <summary>
        /// Copies the image file to Config.TempDirectory, so that the original can change or go.
        /// </summary>
        /// <returns>The copy's path, or null when file is null</returns>
        public static string CopyToTempImageFile(string file)
        {
            if (file == null)
                return null;

            Directory.CreateDirectory(Config.TempDirectory);
            string copy = Path.Combine(Config.TempDirectory, Guid.NewGuid().ToString("N") + Path.GetExtension(file));
            File.Copy(file, copy);
            return copy;
        }
    }

    /// <summary>
    /// Marks the end of each call into a provider.
    /// </summary>
    public static class ProblemReporter
    {
        public static void CallComplete()
        {
            Dazzle.DB.Tracer.Misc.Trace("Provider call complete");
        }
    }
}
