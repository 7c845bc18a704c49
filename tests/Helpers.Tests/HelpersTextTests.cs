/*
 * Tests escaping of saved values in Parser and Text: escaped text must hold no '<', '>', ',' or
 * line break, and must unescape to the original. Other tests cover UTF-16 decoding limited to a
 * byte count, and encoding detection from a byte order mark.
 */
using System;
using System.IO;
using System.Text;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Parser;
using Xunit;

namespace Helpers.Tests
{
    public class HelpersTextTests
    {
        [Fact]
        public void SavedValuesRoundTripWithoutFieldOrLineBreakCharacters()
        {
            // Includes "%3E" and a trailing '%', text that looks escaped already, which must come
            // back unchanged.
            const string value = "a<b>c,d%3E e\r\nf\n%";
            string escaped = Parser.EscapeSaveString(value);

            Assert.Equal(-1, escaped.IndexOfAny(new[] { '<', '>', ',', '\r', '\n' }));
            Assert.Equal(value, Parser.UnescapeSaveString(escaped));
            Assert.Equal(value, Text.UnescapeSaveString(Text.EscapeSaveString(value)));
            // Null escapes to an empty string, not null.
            Assert.Equal(string.Empty, Parser.EscapeSaveString(null));
        }

        [Fact]
        public void UnicodeBytesUseOnlyTheGivenCount()
        {
            byte[] buffer = new byte[64];
            Parser.ToUnicodeByteArray("Prüfung").CopyTo(buffer, 0);

            // 8 bytes are 4 UTF-16 characters, "Prüf"; the rest of the word and the zero bytes
            // after it are ignored.
            Assert.Equal("Prüf", Parser.FromUnicodeByteArray(buffer, 8));
        }

        [Fact]
        public void EncodingIsTakenFromTheByteOrderMark()
        {
            string file = Path.GetTempFileName();
            try
            {
                Func<byte[], Encoding> detect = bytes => { File.WriteAllBytes(file, bytes); return Text.GetEncoding(file); };

                // The marks are EF BB BF for UTF-8, FF FE for UTF-16LE, FE FF for UTF-16BE and 00
                // 00 FE FF for UTF-32BE (code page 12001); a file without a mark is read as ASCII.
                Assert.Equal(Encoding.UTF8.CodePage, detect(new byte[] { 0xef, 0xbb, 0xbf, 0x41 }).CodePage);
                Assert.Equal(Encoding.Unicode.CodePage, detect(new byte[] { 0xff, 0xfe, 0x41, 0 }).CodePage);
                Assert.Equal(Encoding.BigEndianUnicode.CodePage, detect(new byte[] { 0xfe, 0xff, 0, 0x41 }).CodePage);
                Assert.Equal(12001, detect(new byte[] { 0, 0, 0xfe, 0xff }).CodePage); // UTF-32BE
                Assert.Equal(Encoding.ASCII.CodePage, detect(new byte[] { 0x41 }).CodePage);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
