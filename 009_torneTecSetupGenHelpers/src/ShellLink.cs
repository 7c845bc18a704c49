using System;
using System.IO;
using System.Text;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// A Windows shortcut (.lnk file) to a file.
    /// </summary>
    /// <remarks>
    /// Save writes the Shell Link Binary File Format ([MS-SHLLINK]) itself: a header, the link
    /// info with the local path of the target, the description and the working folder.
    /// </remarks>
    public class ShellLink
    {
        /// <summary>
        /// How the window of the target starts.
        /// </summary>
        public enum LinkDisplayMode
        {
            /// <summary>
            /// Normal window (SW_SHOWNORMAL).
            /// </summary>
            edmNormal = 1,

            /// <summary>
            /// Minimized without activation (SW_SHOWMINNOACTIVE).
            /// </summary>
            edmMinimized = 7,

            /// <summary>
            /// Maximized window (SW_SHOWMAXIMIZED).
            /// </summary>
            edmMaximized = 3
        }

        // LinkFlags
        private const int HasLinkInfo = 0x02;
        private const int HasName = 0x04;
        private const int HasWorkingDir = 0x10;
        private const int IsUnicode = 0x80;

        private static readonly Guid ShellLinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        /// <summary>
        /// Creates an empty shortcut with a normal window.
        /// </summary>
        public ShellLink()
        {
            this.DisplayMode = LinkDisplayMode.edmNormal;
        }

        /// <summary>
        /// The full path of the target file.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// The description (tool tip) of the shortcut.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// How the window of the target starts.
        /// </summary>
        public LinkDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Writes the shortcut file; its folder is created if missing. The working folder is the
        /// folder of the target.
        /// </summary>
        /// <param name="lnkFile">The .lnk file to write.</param>
        public void Save(string lnkFile)
        {
            FileInfo target = new FileInfo(this.Target);
            Encoding ansi = Encoding.Default;

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // ShellLinkHeader
                writer.Write(0x4C);
                writer.Write(ShellLinkClsid.ToByteArray());
                writer.Write(HasLinkInfo | HasName | HasWorkingDir | IsUnicode);
                writer.Write(target.Exists ? (int)target.Attributes : 0);
                writer.Write(target.Exists ? target.CreationTimeUtc.ToFileTimeUtc() : 0L);
                writer.Write(target.Exists ? target.LastAccessTimeUtc.ToFileTimeUtc() : 0L);
                writer.Write(target.Exists ? target.LastWriteTimeUtc.ToFileTimeUtc() : 0L);
                writer.Write(target.Exists ? (int)target.Length : 0);
                writer.Write(0); // icon index
                writer.Write((int)this.DisplayMode);
                writer.Write((short)0); // hot key
                writer.Write(new byte[10]); // reserved

                // LinkInfo: VolumeID (fixed drive, no label) and LocalBasePath
                byte[] basePath = ansi.GetBytes(target.FullName + "\0");
                const int headerSize = 0x1C;
                const int volumeIdSize = 0x11;
                writer.Write(headerSize + volumeIdSize + basePath.Length + 1);
                writer.Write(headerSize);
                writer.Write(0x01); // VolumeIDAndLocalBasePath
                writer.Write(headerSize);
                writer.Write(headerSize + volumeIdSize);
                writer.Write(0); // no network path
                writer.Write(headerSize + volumeIdSize + basePath.Length);
                writer.Write(volumeIdSize);
                writer.Write(3); // DRIVE_FIXED
                writer.Write(0); // serial number
                writer.Write(0x10); // label offset
                writer.Write((byte)0); // empty label
                writer.Write(basePath);
                writer.Write((byte)0); // empty path suffix

                // StringData
                WriteString(writer, this.Description ?? string.Empty);
                WriteString(writer, target.DirectoryName);

                // TerminalBlock
                writer.Write(0);

                writer.Flush();
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(lnkFile)));
                File.WriteAllBytes(lnkFile, stream.ToArray());
            }
        }

        /// <summary>
        /// A StringData entry: character count and UTF-16 characters.
        /// </summary>
        private static void WriteString(BinaryWriter writer, string text)
        {
            writer.Write((short)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
