/*
 * Sends sales through TestRun to the servers that EetServerFixture starts. The tests cover a
 * confirmed send, a repeat send with codes from an earlier run, rejection of a malformed DIC, the
 * silent-mode switch and a timeout. SEND supplies the certificate, tax amounts, normal mode and a
 * 5000 ms limit, and each test appends the sale.
 */
using System.Collections.Generic;
using Xunit;

namespace WelreNex.EET.Sender.Tests
{
    public class EetSendTests : IClassFixture<EetServerFixture>
    {
        private const string SEND = "CertThumbprint=" + TestRun.THUMBPRINT + "\nIsCheckMode=false\nZaklDan1=1020.25\nDan1=214.25\nTimeout=5000\n";

        [Fact]
        public void Send_IsConfirmed_WithFikAndCodes()
        {
            Assert.Empty(TestRun.Run(Const.OPERATION_SEND, SEND + TestRun.SALE, out var outputFileName));

            var output = TestRun.Output(outputFileName, Const.TITLE_SEND);
            Assert.Equal(39, output["fik"].Length);
            Assert.Equal("True", output["isconfirmdatespecified"]);
            Assert.NotEqual("0001.01.01 00:00:00", output["confirmdate"]);
            Assert.Equal("False", output["isrejectdatespecified"]);
            TestRun.AssertCodes(output, TestRun.SALE_TEXT);
            Assert.Contains(output["fik"], TestRun.Detail(outputFileName, Const.FILE_DETAIL_SHORT));
        }

        [Fact]
        public void RepeatSend_SendsTheCodesOfTheEarlierRun()
        {
            TestRun.Run(Const.OPERATION_GENERATE_PKP, "CertThumbprint=" + TestRun.THUMBPRINT + "\n" + TestRun.SALE, out var firstFileName);
            var first = TestRun.Output(firstFileName, Const.TITLE_PKP);
            // The sale number differs from the one the codes were made for, so only codes sent
            // unchanged draw the server's PKP warning.
            var codes = $"IsFirstSend=false\nPkp1={first["pkp1"]}\nPkp2={first["pkp2"]}\nBkp={first["bkp"]}\n";
            Assert.Empty(TestRun.Run(Const.OPERATION_SEND, SEND + codes + TestRun.SALE.Replace("ZQ42", "ZQ43"), out var outputFileName));

            var output = TestRun.Output(outputFileName, Const.TITLE_SEND);
            Assert.Equal(39, output["fik"].Length);
            // The codes are checked against the ZQ42 text they were made for, which shows they
            // were sent unchanged rather than made anew for ZQ43.
            TestRun.AssertCodes(output, TestRun.SALE_TEXT);
            Assert.Contains("Varování, kód 3: Chybna hodnota PKP", TestRun.Detail(outputFileName, Const.FILE_DETAIL_FULL));
        }

        [Fact]
        public void WrongDicPopl_IsRejected()
        {
            // CZ12 fails the server's pattern of CZ plus 8 to 10 digits, so the reply is Chyba
            // code 6 and no FIK.
            Assert.Empty(TestRun.Run(Const.OPERATION_SEND, SEND + TestRun.SALE.Replace("CZ00000019", "CZ12"), out var outputFileName));

            var output = TestRun.Output(outputFileName, Const.TITLE_SEND);
            Assert.Equal("True", output["isrejectdatespecified"]);
            Assert.Equal("False", output["isconfirmdatespecified"]);
            Assert.Equal("", output["fik"]);
            Assert.Contains("kódem 6: DIC poplatnika ma chybnou strukturu", TestRun.Detail(outputFileName, Const.FILE_DETAIL_SHORT));
        }

        [Fact]
        public void Errors_AreShownInAWindow_UnlessSilent()
        {
            Assert.True(new EetSendApplicationConfiguration(new Dictionary<string, string>()).ShowErrors);
            Assert.False(new EetSendApplicationConfiguration(new Dictionary<string, string> {{"issilentmode", "true"}}).ShowErrors);
        }

        [Fact]
        public void ServerThatNeverAnswers_TriggersTimeout_AndKeepsCodes()
        {
            // IsPlayground=false selects the production URL, which the fixture serves with a
            // listener that accepts and never answers, so 500 ms runs out.
            var lines = SEND.Replace("Timeout=5000", "Timeout=500") + "IsPlayground=false\n" + TestRun.SALE;
            Assert.Empty(TestRun.Run(Const.OPERATION_SEND, lines, out var outputFileName));

            var output = TestRun.Output(outputFileName, Const.TITLE_SEND);
            Assert.Equal("True", output["istimeouttriggered"]);
            Assert.Equal("", output["fik"]);
            TestRun.AssertCodes(output, TestRun.SALE_TEXT);
        }
    }
}
