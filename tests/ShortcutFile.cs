using System.IO;
using System.Text;

namespace Dazzle.Tests
{
    /// <summary>
    /// Writes a shell link (.lnk) file as Windows does: a header, a one-item target ID list, a
    /// LinkInfo holding the target's local path, and the icon location as Unicode StringData.
    /// </summary>
    static class ShortcutFile
    {
        public static void Write(string file, string target, string iconLocation)
        {
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                int flags = 0x1 | 0x80 | (target != null ? 0x2 : 0) | (iconLocation != null ? 0x40 : 0);
                writer.Write(0x4C);
                writer.Write(new byte[] { 0x01, 0x14, 0x02, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 });
                writer.Write(flags);
                writer.Write(new byte[0x4C - 0x18]);

                writer.Write((ushort)6);
                writer.Write((ushort)4);
                writer.Write((ushort)0xABCD);
                writer.Write((ushort)0);

                if (target != null)
                {
                    byte[] path = Encoding.ASCII.GetBytes(target + "\0");
                    byte[] volumeId = { 0x11, 0, 0, 0, 3, 0, 0, 0, 1, 2, 3, 4, 0x10, 0, 0, 0, 0 };
                    int basePathOffset = 0x1C + volumeId.Length;
                    writer.Write(basePathOffset + path.Length + 1);
                    writer.Write(0x1C);
                    writer.Write(1);
                    writer.Write(0x1C);
                    writer.Write(basePathOffset);
                    writer.Write(0);
                    writer.Write(basePathOffset + path.Length);
                    writer.Write(volumeId);
                    writer.Write(path);
                    writer.Write((byte)0);
                }

                if (iconLocation != null)
                {
                    writer.Write((ushort)iconLocation.Length);
                    writer.Write(Encoding.Unicode.GetBytes(iconLocation));
                }
                writer.Write(0);
            }
        }
    }
}
