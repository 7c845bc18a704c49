/*
 * Builds byte arrays laid out as PE files, so manifest and resource readers can run on real images
 * without a compiler. Resource and Manifest only queue tuples; Build decides the sections first:
 * .text always, .cor only when ClrFlags is set, .rsrc from BuildResources, and .reloc on the next
 * 0x1000 boundary after .rsrc. It then writes the DOS header, the file and optional headers, 16
 * data directories pointing at those sections, the section headers, and each section body padded
 * to 0x200. Write is Build plus saving to a new or existing folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RegfreeUtilities.Tests
{
    /// <summary>
    /// Assembles small PE images for the tests: headers, a code section, optionally a managed
    /// (CLI) header in a section of its own, a resource section with the given resources, and a
    /// relocation section.
    /// </summary>
    internal class PeImage
    {
        /// <summary>
        /// Machine values of the PE file header; Amd64 also switches Build to the 64-bit optional
        /// header layout.
        /// </summary>
        public const ushort I386 = 0x14c;
        public const ushort Amd64 = 0x8664;

        /// <summary>
        /// Each tuple holds the resource type (an int id or a string name), the int name id, the
        /// language and the UTF-8 bytes.
        /// </summary>
        private readonly List<Tuple<object, int, ushort, byte[]>> resources = new List<Tuple<object, int, ushort, byte[]>>();

        public ushort Machine { get; set; } = I386;

        /// <summary>Flags of the CLI header (1 = IL only); null: no CLI header.</summary>
        public uint? ClrFlags { get; set; }

        /// <summary>Overrides the RVA the CLI data directory points to.</summary>
        public uint? ClrDirectoryRva { get; set; }

        /// <summary>
        /// The text is stored as UTF-8 bytes; returning this lets calls chain before Write.
        /// </summary>
        public PeImage Resource(object type, int name, string text, ushort language = 0)
        {
            this.resources.Add(Tuple.Create(type, name, language, Encoding.UTF8.GetBytes(text)));
            return this;
        }

        public PeImage Manifest(string xml, int id)
        {
            // Stores the XML as a resource of type 24, the manifest resource type, in language 0.
            return this.Resource(24, id, xml);
        }

        public string Write(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, this.Build());
            return path;
        }

        public byte[] Build()
        {
            bool pe64 = this.Machine == Amd64;
            // 224 or 240 bytes: 96 or 112 bytes of fixed fields plus 16 data directories of 8
            // bytes each.
            int optionalSize = pe64 ? 240 : 224;
            // Tuple fields are name, RVA, body and virtual size; .text is 0x200 zero bytes at RVA
            // 0x1000.
            var sections = new List<Tuple<string, uint, byte[], uint>> { Tuple.Create(".text", 0x1000u, new byte[0x200], 0x1000u) };
            uint clrRva = 0;
            if (this.ClrFlags.HasValue)
            {
                // the CLI header starts the section right after .text
                var cor = new byte[0x200];
                // Per the CLI header layout: the size 72 at offset 0, the runtime version at
                // offsets 4 and 6, and the flags at offset 16.
                BitConverter.GetBytes(72u).CopyTo(cor, 0);
                BitConverter.GetBytes((ushort)2).CopyTo(cor, 4);
                BitConverter.GetBytes((ushort)5).CopyTo(cor, 6);
                BitConverter.GetBytes(this.ClrFlags.Value).CopyTo(cor, 16);
                // 0x2000 is the first 0x1000-aligned RVA after .text.
                clrRva = 0x2000;
                sections.Add(Tuple.Create(".cor", clrRva, cor, 72u));
            }

            // .rsrc stays at 0x3000 whether or not .cor exists.
            uint rsrcRva = 0x3000;
            var rsrc = this.BuildResources(rsrcRva);
            sections.Add(Tuple.Create(".rsrc", rsrcRva, rsrc, (uint)rsrc.Length));
            // as in a C# compiler's exe, .reloc follows .rsrc
            uint relocRva = (rsrcRva + (uint)rsrc.Length + 0xFFF) & ~0xFFFu;
            sections.Add(Tuple.Create(".reloc", relocRva, new byte[12], 12u));

            var image = new MemoryStream();
            var w = new BinaryWriter(image);
            // DOS header; e_sp (offset 16) is odd, so a CLI header read from here would look IL only
            w.Write((ushort)0x5A4D);
            w.Write(new byte[14]);
            w.Write((ushort)0xB9);
            w.Write(new byte[6]);
            w.Write((ushort)0x40);
            w.Write(new byte[34]);
            // File offset 60 holds e_lfanew; 0x40 places the NT headers right after this 64-byte
            // DOS header.
            w.Write(0x40);
            // NT headers
            w.Write(0x00004550u);
            w.Write(this.Machine);
            w.Write((ushort)sections.Count);
            // Twelve zero bytes fill the time stamp and symbol table fields of the file header.
            w.Write(new byte[12]);
            w.Write((ushort)optionalSize);
            w.Write((ushort)0x0102);
            // 0x10b marks a PE32 optional header and 0x20b a PE32+ one.
            w.Write((ushort)(pe64 ? 0x20b : 0x10b));
            w.Write(new byte[2]);
            w.Write(0x200u); // SizeOfCode
            // These 24 bytes reach up to ImageBase in both layouts: PE32 has BaseOfData plus a
            // 4-byte ImageBase, while PE32+ has an 8-byte ImageBase.
            w.Write(new byte[24]);
            w.Write(0x1000u); // SectionAlignment
            w.Write(0x200u); // FileAlignment
            w.Write(new byte[20]);
            w.Write(0x200u); // SizeOfHeaders
            // Stack and heap sizes take 4 bytes each in PE32 and 8 in PE32+, hence 28 or 44 bytes
            // up to NumberOfRvaAndSizes.
            w.Write(new byte[pe64 ? 44 : 28]);
            w.Write(16u);
            for (int i = 0; i < 16; i++)
            {
                // Only directory 2 (resources), 5 (base relocations) and 14 (CLI header, only with
                // ClrFlags) are filled; the override can point the CLI entry somewhere other than
                // the .cor section.
                uint rva = i == 2 ? rsrcRva : i == 5 ? relocRva : i == 14 && this.ClrFlags.HasValue ? this.ClrDirectoryRva ?? clrRva : 0;
                uint size = i == 2 ? (uint)rsrc.Length : i == 5 ? 12u : i == 14 && this.ClrFlags.HasValue ? 72u : 0;
                w.Write(rva);
                w.Write(size);
            }

            // Bodies start at 0x200, the header size; the headers fit below it: a 64-bit image
            // with 4 sections needs 64 + 24 + 240 + 4 × 40 = 488 bytes.
            uint raw = 0x200;
            foreach (var section in sections)
            {
                // Raw sizes are rounded up to the 0x200 file alignment, so the 12-byte .reloc
                // still takes 0x200 bytes on disk.
                uint rawSize = (uint)(section.Item3.Length + 0x1FF) & ~0x1FFu;
                w.Write(Encoding.ASCII.GetBytes(section.Item1.PadRight(8, '\0')));
                w.Write(section.Item4);
                w.Write(section.Item2);
                w.Write(rawSize);
                w.Write(raw);
                w.Write(new byte[16]);
                raw += rawSize;
            }

            foreach (var section in sections)
            {
                // The first body lands at 0x200 after the shorter headers; every later one follows
                // a body padded to 0x200, matching the raw pointers already written into the
                // section headers.
                image.Position = image.Length < 0x200 ? 0x200 : image.Length;
                w.Write(section.Item3);
                // Growing the stream zero-fills the padding up to the next 0x200 boundary.
                image.SetLength((image.Length + 0x1FF) & ~0x1FFL);
            }

            return image.ToArray();
        }

        /// <summary>
        /// The resource directory: types (named first), names, languages, data entries, the
        /// names of string types, and the data.
        /// </summary>
        private byte[] BuildResources(uint sectionRva)
        {
            // Types with string names come first, because a resource directory lists its named
            // entries before its id entries.
            var types = this.resources.GroupBy(r => r.Item1).OrderBy(g => g.Key is string ? 0 : 1).ToList();
            var nameGroups = types.Select(t => t.GroupBy(r => r.Item2).OrderBy(g => g.Key).ToList()).ToList();
            // The root directory is a 16-byte header plus 8 bytes per type entry; type directories
            // follow it, then name directories, data entries, type name strings, and finally the
            // data.
            int offset = 16 + 8 * types.Count;
            var typeDirs = new List<int>();
            var nameDirs = new List<List<int>>();
            foreach (var names in nameGroups)
            {
                typeDirs.Add(offset);
                offset += 16 + 8 * names.Count;
            }

            foreach (var names in nameGroups)
            {
                // One directory per name, sized by the number of languages grouped under that
                // name.
                nameDirs.Add(names.Select(n => { var o = offset; offset += 16 + 8 * n.Count(); return o; }).ToList());
            }

            var entries = new Dictionary<object, int>();
            foreach (var r in this.resources)
            {
                // Each resource gets a 16-byte data entry, keyed by its own tuple.
                entries[r] = offset;
                offset += 16;
            }

            var strings = new Dictionary<object, int>();
            foreach (var t in types.Where(t => t.Key is string))
            {
                strings[t.Key] = offset;
                // A name string is a 2-byte length plus UTF-16 characters: "TYPELIB" takes 2 + 14
                // = 16 bytes.
                offset += 2 + 2 * ((string)t.Key).Length;
            }

            var data = new Dictionary<object, int>();
            foreach (var r in this.resources)
            {
                // Each data block starts on a 4-byte boundary.
                offset = (offset + 3) & ~3;
                data[r] = offset;
                offset += r.Item4.Length;
            }

            // For a single manifest resource: root 24 bytes, type directory at 24, name directory
            // at 48, data entry at 72, data at 88, so the buffer holds 88 plus the text length.
            var buffer = new byte[offset];
            var w = new BinaryWriter(new MemoryStream(buffer));
            // Writes only the named and id entry counts at offsets 12 and 14; the rest of each
            // 16-byte directory header stays zero.
            Action<int, int, int> directory = (at, named, ids) =>
            {
                w.Seek(at + 12, SeekOrigin.Begin);
                w.Write((ushort)named);
                w.Write((ushort)ids);
            };
            directory(0, types.Count(t => t.Key is string), types.Count(t => !(t.Key is string)));
            for (int t = 0; t < types.Count; t++)
            {
                w.Seek(16 + 8 * t, SeekOrigin.Begin);
                // A string type is written as its name offset with the high bit set; an int type
                // is written as the plain id.
                w.Write(types[t].Key is string ? 0x80000000u | (uint)strings[types[t].Key] : Convert.ToUInt32(types[t].Key));
                // The high bit marks that the entry points to a subdirectory, not to a data entry.
                w.Write(0x80000000u | (uint)typeDirs[t]);
                directory(typeDirs[t], 0, nameGroups[t].Count);
                for (int n = 0; n < nameGroups[t].Count; n++)
                {
                    w.Seek(typeDirs[t] + 16 + 8 * n, SeekOrigin.Begin);
                    w.Write((uint)nameGroups[t][n].Key);
                    w.Write(0x80000000u | (uint)nameDirs[t][n]);
                    var languages = nameGroups[t][n].ToList();
                    directory(nameDirs[t][n], 0, languages.Count);
                    for (int l = 0; l < languages.Count; l++)
                    {
                        w.Seek(nameDirs[t][n] + 16 + 8 * l, SeekOrigin.Begin);
                        w.Write((uint)languages[l].Item3);
                        // Language entries are leaves: they point to the data entry without the
                        // high bit.
                        w.Write((uint)entries[languages[l]]);
                    }
                }
            }

            foreach (var r in this.resources)
            {
                w.Seek(entries[r], SeekOrigin.Begin);
                // The data entry needs an RVA, so the section's RVA is added to the offset within
                // the section.
                w.Write(sectionRva + (uint)data[r]);
                w.Write((uint)r.Item4.Length);
                w.Seek(data[r], SeekOrigin.Begin);
                w.Write(r.Item4);
            }

            foreach (var s in strings)
            {
                w.Seek(s.Value, SeekOrigin.Begin);
                // The length counts characters, not bytes.
                w.Write((ushort)((string)s.Key).Length);
                w.Write(Encoding.Unicode.GetBytes((string)s.Key));
            }

            return buffer;
        }
    }
}
