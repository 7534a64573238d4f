using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Dazzle.DB
{
    /// <summary>
    /// Image files kept in Config.ImageCacheDir, one file a key.
    /// </summary>
    public static class ImageFileCache
    {
        /// <returns>The path of the file cached under key, or null when there is none</returns>
        public static string Get(string key)
        {
            string file = FileFor(key);
            return File.Exists(file) ? file : null;
        }

        /// <summary>
        /// Saves the image as a PNG under key.
        /// </summary>
        public static string Put(string key, Image image)
        {
            string file = FileFor(key);
            Directory.CreateDirectory(Config.ImageCacheDir);
            image.Save(file, ImageFormat.Png);
            return file;
        }

        /// <summary>
        /// Saves the bytes as they are under key.
        /// </summary>
        public static string Put(string key, byte[] data)
        {
            string file = FileFor(key);
            Directory.CreateDirectory(Config.ImageCacheDir);
            File.WriteAllBytes(file, data);
            return file;
        }

        /// <summary>
        /// Characters that a file name can't hold are replaced, so each key names one file.
        /// </summary>
        static string FileFor(string key)
        {
            StringBuilder name = new StringBuilder(key);
            foreach (char c in Path.GetInvalidFileNameChars())
                name.Replace(c, '_');
            name.Replace('\\', '_');
            return Path.Combine(Config.ImageCacheDir, name + ".png");
        }
    }
}
