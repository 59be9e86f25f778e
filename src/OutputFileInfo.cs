/*
 * Holds one file to write, with either text or byte content, and writes it in Save, replacing any
 * existing file.
 */
using System.Text;
using System.IO;

namespace WelreNex.EET.Sender
{
    internal class OutputFileInfo
    {
        /// <summary>
        /// Text is written in code page 852 unless a caller sets another encoding. The encoding
        /// plays no part for byte content.
        /// </summary>
        public Encoding Encoding { private get; set; } = Encoding.GetEncoding(Const.LATIN2_CODEPAGE);

        public OutputFileInfo(string fileName, string content)
        {
            FileName = fileName;
            StringContent = content;
            ByteContent = null;
        }

        public OutputFileInfo(string fileName, byte[] content)
        {
            FileName = fileName;
            ByteContent = content;
            StringContent = null;
        }

        private string FileName { get; }

        private string StringContent { get; }

        private byte[] ByteContent { get; }

        private bool IsByteContent => ByteContent != null;

        public void Save()
        {
            // Byte content wins whenever it is non-null; otherwise the string is written as text.
            if (IsByteContent)
            {
                File.WriteAllBytes(FileName, ByteContent);
            }
            else
            {
                File.WriteAllText(FileName, StringContent, Encoding);
            }
        }
    }
}
