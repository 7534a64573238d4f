/*
 * Lists the .lnk files in a folder and parses each file's binary shell link layout by hand to
 * recover its local target path and icon location. GetShortcuts returns a deferred sequence, so
 * each file is read only when the caller reaches it. A file whose header size is wrong yields a
 * shortcut with only Location set. Parsing walks the sections in the fixed order the flags define,
 * moving the offset past each one it meets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Dazzle.Install
{
    /// <summary>
    /// A shortcut (.lnk) file.
    /// </summary>
    public interface IShortcut
    {
        /// <summary>The local path the shortcut starts, or null</summary>
        string TargetPath { get; }

        /// <summary>The file its icon comes from, or null</summary>
        string IconLocation { get; }

        /// <summary>The shortcut file itself</summary>
        string Location { get; }
    }

    public static class Shortcuts
    {
        /// <returns>Each *.lnk file in folder, none when folder does not exist</returns>
        public static IEnumerable<IShortcut> GetShortcuts(string folder, SearchOption searchOption)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return Enumerable.Empty<IShortcut>();

            // The file list is taken now, but each Shortcut constructor, and so its file read,
            // runs during enumeration, where any I/O error will surface.
            return Directory.GetFiles(folder, "*.lnk", searchOption).Select(file => (IShortcut)new Shortcut(file));
        }

        /// <summary>
        /// Reads a shell link file: the header, then the optional target ID list, LinkInfo and
        /// StringData sections that its flags name.
        /// </summary>
        sealed class Shortcut : IShortcut
        {
            const int HasLinkTargetIDList = 0x1;
            const int HasLinkInfo         = 0x2;
            const int HasName             = 0x4;
            const int HasRelativePath     = 0x8;
            const int HasWorkingDir       = 0x10;
            const int HasArguments        = 0x20;
            const int HasIconLocation     = 0x40;
            const int IsUnicode           = 0x80;
            const int HeaderSize          = 0x4C;

            public string TargetPath { get; private set; }
            public string IconLocation { get; private set; }
            public string Location { get; private set; }

            public Shortcut(string file)
            {
                Location = file;
                byte[] data = File.ReadAllBytes(file);
                // The first field must equal the header size, 0x4C. Otherwise the file is not
                // parsed, and TargetPath and IconLocation stay null.
                if (data.Length < HeaderSize || BitConverter.ToInt32(data, 0) != HeaderSize)
                    return;

                int flags = BitConverter.ToInt32(data, 0x14);
                int pos = HeaderSize;
                // The ID list is prefixed by its own 2-byte size, so it is skipped whole. For
                // example, a size of 0x20 moves pos from 0x4C to 0x6E.
                if ((flags & HasLinkTargetIDList) != 0)
                    pos += 2 + BitConverter.ToUInt16(data, pos);

                if ((flags & HasLinkInfo) != 0)
                {
                    TargetPath = ReadLocalBasePath(data, pos);
                    // The first 4 bytes of LinkInfo hold its total size, which is used to step
                    // past it.
                    pos += BitConverter.ToInt32(data, pos);
                }

                bool unicode = (flags & IsUnicode) != 0;
                // The string sections appear in this order, each present only when its flag is
                // set, so every earlier one must be stepped over to reach the icon location.
                foreach (int stringFlag in new[] { HasName, HasRelativePath, HasWorkingDir, HasArguments, HasIconLocation })
                {
                    if ((flags & stringFlag) == 0)
                        continue;
                    int count = BitConverter.ToUInt16(data, pos);
                    // The count is in characters, so 10 Unicode characters take 20 bytes and the
                    // next section starts 22 bytes on.
                    int size = unicode ? count * 2 : count;
                    string value = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, pos + 2, size);
                    pos += 2 + size;
                    if (stringFlag == HasIconLocation)
                        IconLocation = value;
                }
            }

            /// <summary>
            /// The LinkInfo's LocalBasePath, in Unicode where the header gives its offset, or null
            /// when the link has no local path.
            /// </summary>
            static string ReadLocalBasePath(byte[] data, int linkInfo)
            {
                const int VolumeIDAndLocalBasePath = 0x1;
                int headerSize = BitConverter.ToInt32(data, linkInfo + 4);
                int linkInfoFlags = BitConverter.ToInt32(data, linkInfo + 8);
                if ((linkInfoFlags & VolumeIDAndLocalBasePath) == 0)
                    return null;

                // A LinkInfo header of 0x24 bytes or more carries the offset of a Unicode
                // LocalBasePath at 0x1C. A smaller header has only the ANSI offset at 0x10.
                if (headerSize >= 0x24)
                {
                    int start = linkInfo + BitConverter.ToInt32(data, linkInfo + 0x1C);
                    int end = start;
                    // Scans two bytes at a time for a zero UTF-16 terminator.
                    while (data[end] != 0 || data[end + 1] != 0)
                        end += 2;
                    return Encoding.Unicode.GetString(data, start, end - start);
                }
                else
                {
                    int start = linkInfo + BitConverter.ToInt32(data, linkInfo + 0x10);
                    // The ANSI path ends at its first zero byte.
                    int end = Array.IndexOf(data, (byte)0, start);
                    return Encoding.Default.GetString(data, start, end - start);
                }
            }
        }
    }
}
