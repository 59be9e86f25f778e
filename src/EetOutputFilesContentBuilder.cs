/*
 * Turns an EET service response into the files the program writes: an INI-style main response file
 * plus the short and full status detail files. The static Build wraps one response in a single-use
 * builder. Both section builders run, but only the one whose title matches writes anything, so for
 * any other title the main file is empty. Files are listed as short detail, full detail, then main
 * file, which is also the order ApplicationRunner saves them in, and all three use code page 852.
 */
using System.Collections.Generic;
using System.Text;

namespace WelreNex.EET.Sender
{
    internal class EetOutputFilesContentBuilder
    {
        private readonly EetServiceResponse m_eetResponse;
        private readonly List<OutputFileInfo> m_outputFiles;
        private readonly StringBuilder m_mainOutputFileContent;
        private readonly string m_title;
        private readonly string m_outputFileName;

        private EetOutputFilesContentBuilder(EetServiceResponse eetResponse, string title, string outputFileName)
        {
            m_eetResponse = eetResponse;
            m_mainOutputFileContent = new StringBuilder();
            m_outputFiles = new List<OutputFileInfo>();
            m_title = title;
            m_outputFileName = outputFileName;
        }

        public static IEnumerable<OutputFileInfo> Build(EetServiceResponse eetResponse, string title, string outputFileName)
        {
            var builder = new EetOutputFilesContentBuilder(eetResponse, title, outputFileName);
            return builder.Build();
        }

        private IEnumerable<OutputFileInfo> Build()
        {
            // Each of these two returns at once unless m_title is its own title, so exactly one of
            // them writes for the two known titles.
            BuildMainOutputFileContentForSend();
            BuildMainOutputFileContentForPkp();
            FillStateDetailShort();
            FillStateDetailFull();

            // The main file is named by the caller's output path, and the detail files share its
            // directory.
            var mainOutputFile = new OutputFileInfo(m_outputFileName, m_mainOutputFileContent.ToString()) {Encoding = Encoding.GetEncoding(Const.LATIN2_CODEPAGE)};
            m_outputFiles.Add(mainOutputFile);

            return m_outputFiles;
        }

        private void BuildMainOutputFileContentForSend()
        {
            if (Const.TITLE_SEND != m_title)
                return;

            var pkp1 = string.Empty;
            var pkp2 = string.Empty;

            // A null or empty PKP leaves both halves empty. Otherwise it must be at least 200
            // characters long, or Substring throws and ApplicationRunner reports the exception.
            // For a 344-character PKP, Pkp1 gets characters 0 to 199 and Pkp2 the remaining 144.
            // EetSendApplicationConfiguration joins Pkp1 and Pkp2 back together when reading
            // input.
            if (!string.IsNullOrEmpty(m_eetResponse.Pkp))
            {
                // from response PKP is returned as one string
                // but it has to be split into 2 strings
                // each of 200 chars length

                // first string is always 200 chars
                pkp1 = m_eetResponse.Pkp.Substring(0, 200);

                // second string can have less then 200 chars
                pkp2 = m_eetResponse.Pkp.Substring(200, m_eetResponse.Pkp.Length - 200);
            }

            // Both dates use the pattern yyyy.MM.dd HH:mm:ss whether or not they are marked as
            // specified. Booleans print as True or False, which GetBoolValue can read back.
            m_mainOutputFileContent
                .AppendLine("[" + m_title + "]")
                .AppendLine("IdMessage=" + m_eetResponse.IdMessage)
                .AppendLine("Fik=" + m_eetResponse.Fik)
                .AppendLine("Pkp1=" + pkp1)
                .AppendLine("Pkp2=" + pkp2)
                .AppendLine("Bkp=" + m_eetResponse.Bkp)
                .AppendLine(
                    $"ConfirmDate={m_eetResponse.ConfirmDate:yyyy.MM.dd HH:mm:ss}")
                .AppendLine(
                    $"RejectDate={m_eetResponse.RejectDate:yyyy.MM.dd HH:mm:ss}")
                .AppendLine($"IsConfirmDateSpecified={m_eetResponse.IsConfirmDateSpecified}")
                .AppendLine($"IsRejectDateSpecified={m_eetResponse.IsRejectDateSpecified}")
                .AppendLine($"IsTimeoutTriggered={m_eetResponse.IsTimeoutTriggered}")
                .AppendLine("CertThumbprint=" + m_eetResponse.CertThumbprint)
                ;
        }

        private void BuildMainOutputFileContentForPkp()
        {
            if (Const.TITLE_PKP != m_title)
                return;

            // Only null is handled here: a null PKP leaves both halves null, and these append as
            // nothing. An empty or shorter-than-200 PKP makes Substring throw.
            var pkp1 = m_eetResponse.Pkp?.Substring(0, 200);
            var pkp2 = m_eetResponse.Pkp?.Substring(200, m_eetResponse.Pkp.Length - 200);

            m_mainOutputFileContent
                .AppendLine("[" + m_title + "]")
                .AppendLine("Pkp1=" + pkp1)
                .AppendLine("Pkp2=" + pkp2)
                .AppendLine("Bkp=" + m_eetResponse.Bkp)
                .AppendLine("CertThumbprint=" + m_eetResponse.CertThumbprint)
                ;
        }

        private void FillStateDetailShort()
        {
            // The status detail texts from the response are written unchanged under their fixed
            // file names in the output file's directory.
            var outputShort = new OutputFileInfo(SenderHelper.BuildShortDetailsFileName(m_outputFileName), m_eetResponse.DetailShort)
            {
                Encoding = Encoding.GetEncoding(Const.LATIN2_CODEPAGE)
            };
            m_outputFiles.Add(outputShort);
        }

        private void FillStateDetailFull()
        {
            // The detail file names depend only on the output file's directory, so every run
            // writes the same two names there and replaces earlier ones.
            var outputFull = new OutputFileInfo(SenderHelper.BuildFullDetailsFileName(m_outputFileName), m_eetResponse.DetailFull)
            {
                Encoding = Encoding.GetEncoding(Const.LATIN2_CODEPAGE)
            };
            m_outputFiles.Add(outputFull);
        }
    }
}
