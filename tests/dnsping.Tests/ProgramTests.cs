/*
 * Runs the built program as a separate dotnet process against the shared responder fixture, then
 * checks its printed output, its exit code and in places its timing. Every test reaches the
 * program through Run, passing command-line arguments and matching text on stdout. The fixture's
 * Queries list is also written by the responder's receive thread, so reading or clearing it takes
 * a lock on the list.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using dnsping.Messages;
using Xunit;

namespace dnsping.Tests
{
    /// <summary>
    /// Runs the built dnsping.dll as a user does, against the responder on 127.0.0.2.
    /// </summary>
    public class ProgramTests : IClassFixture<Responder>
    {
        private readonly Responder m_responder;

        public ProgramTests(Responder responder)
        {
            m_responder = responder;
        }

        private static (string Out, int Code) Run(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            // The assembly that holds DnsMessages is the program itself. ArgumentList passes each
            // argument without shell quoting.
            psi.ArgumentList.Add(typeof(DnsMessages).Assembly.Location);
            foreach (string a in args) psi.ArgumentList.Add(a);
            using Process p = Process.Start(psi)!;
            // Stdout is read to the end before WaitForExit, so a full pipe cannot stall the child.
            // Carriage returns are removed so the expectations can use bare \n on any platform.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (output.Replace("\r", ""), p.ExitCode);
        }

        [Fact]
        public void DefaultsSendFourQueriesAndPrintStatistics()
        {
            Stopwatch sw = Stopwatch.StartNew();
            var (output, code) = Run("example.test", "127.0.0.2");
            Assert.Equal(0, code);
            // With no count or interval options, the four queries must take at least three
            // seconds.
            Assert.True(sw.ElapsedMilliseconds >= 3000);
            Assert.Contains("\nDnsping 127.0.0.2\n", output);
            // The number of pieces from Split, minus one, is the number of matching reply lines.
            Assert.Equal(4, output.Split("Reply from 127.0.0.2: example.test. A IN 60 4 192.0.2.1 time ").Length - 1);
            Assert.Matches(@"Sended: 4, Received: 4, Lost: 0 <0.0 %>\nMin: [\d.]+, Max: [\d.]+, Average: [\d.]+\n", output);
        }

        [Fact]
        public void CountIntervalAndZeroCount()
        {
            Stopwatch sw = Stopwatch.StartNew();
            var (output, code) = Run("--count", "2", "--interval", "0.1", "-W", "1", "example.test", "127.0.0.2");
            Assert.True(sw.ElapsedMilliseconds < 2500);
            Assert.Contains("Sended: 2, Received: 2, Lost: 0", output);
            Assert.Equal(0, code);
            // A count of zero prints nothing at all, not even the banner, and still exits with 0.
            Assert.Equal(("", 0), Run("-c", "0", "example.test", "127.0.0.2"));
        }

        /// <summary>
        /// Type names match regardless of case. For ANY the responder returns type 28, which prints
        /// through the generic data class. An unknown name falls back to A.
        /// </summary>
        [Theory]
        [InlineData("A", "example.test. A IN 60 4 192.0.2.1")]
        [InlineData("ns", "example.test. NS IN 60 6 ns1.example.test.")]
        [InlineData("Cname", "example.test. CNAME IN 60 6 www.example.test.")]
        [InlineData("ptr", "example.test. PTR IN 60 7 host.example.test.")]
        [InlineData("SOA", "example.test. SOA IN 60 34 Pri. NS: ns1.example.test., Mail: admin.example.test., SN: 2026121301, Refresh: 3600, Retry: 600, Expire: 86400, Min. TTL: 300")]
        [InlineData("mx", "example.test. MX IN 60 9 Pref: 10 mail.example.test.")]
        [InlineData("TXT", "example.test. TXT IN 60 12 hello world")]
        [InlineData("any", "example.test. 28 IN 60 16 DnsRDataGeneric with 16 bytes of data")]
        [InlineData("bogus", "example.test. A IN 60 4 192.0.2.1")]
        public void TypeDecodesTheFirstAnswer(string type, string answer)
        {
            var (output, code) = Run("-c", "1", "-t", type, "example.test", "127.0.0.2");
            Assert.Equal(0, code);
            Assert.Contains("Reply from 127.0.0.2: " + answer + " time ", output);
            // The fixed line is expected exactly when the type is unknown.
            Assert.Equal(type == "bogus", output.Contains("Pone bien lo garfio fiera pone!!"));
        }

        [Fact]
        public void RdSetsTheRecursionDesiredBit()
        {
            lock (m_responder.Queries) m_responder.Queries.Clear();
            Run("-c", "1", "--rd", "example.test", "127.0.0.2");
            Run("-c", "1", "example.test", "127.0.0.2");
            lock (m_responder.Queries)
            {
                // Byte 2 is the high flag byte, and 0x01 is RD alone. Run waits for the --rd
                // process to exit, so its query is recorded first.
                Assert.Equal(0x01, m_responder.Queries[0][2]);
                Assert.Equal(0x00, m_responder.Queries[1][2]);
            }
        }

        [Fact]
        public void VerbosePrintsTheWholeReply()
        {
            var (output, _) = Run("-c", "1", "--verbose", "-t", "MX", "example.test", "127.0.0.2");
            // ID 0x0 and flags 0x8000 come from the responder echoing the program's query header
            // with only QR added, since RD was not requested.
            Assert.Contains("HEADER\nID: 0x0\nFlags: 0x8000 => Response QUERY - - - - 0 OK\n#Questions: 1 #Answers: 1 #Authorities: 1 #Additionals: 1\n\n"
                + "QUESTION\nexample.test. MX IN\n\nANSWERS\nexample.test. MX IN 60 9 Pref: 10 mail.example.test.\n\n"
                + "AUTHORITIES\nexample.test. NS IN 60 6 ns1.example.test.\n\nADDITIONALS\nns1.example.test. A IN 60 4 192.0.2.1\n", output);
        }

        [Fact]
        public void QuietPrintsOnlyTheStatistics()
        {
            var (output, _) = Run("-c", "1", "--quiet", "example.test", "127.0.0.2");
            // The pattern is anchored at both ends, so quiet mode may print the two statistics
            // lines and nothing else.
            Assert.Matches(@"^Sended: 1, Received: 1, Lost: 0 <0.0 %>\nMin: [\d.]+, Max: [\d.]+, Average: [\d.]+\n$", output);
        }

        [Fact]
        public void CsvPrintsTheStatisticsAsCsv()
        {
            var (output, _) = Run("-c", "2", "-i", "0", "--csv", "example.test", "127.0.0.2");
            Assert.Matches(@"\nSended;Received;Lost;Min;Max;Average\n2;2;0;[\d.]+;[\d.]+;[\d.]+\n$", output);
        }

        [Fact]
        public void ErrorReplyShowsTheRcode()
        {
            var (output, _) = Run("-c", "1", "missing.test", "127.0.0.2");
            // A name starting with "missing" makes the responder return RCODE 3, and the reply
            // line then shows the rcode name instead of a record.
            Assert.Contains("Reply from 127.0.0.2: Name_Error time ", output);
        }

        [Fact]
        public void NoReplyTimesOut()
        {
            using UdpClient silent = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 53));
            var (output, _) = Run("-c", "1", "-W", "0.5", "example.test", "127.0.0.3");
            Assert.Contains("No reply from 127.0.0.3 for example.test - Connection timed out.\n", output);
            Assert.Contains("Sended: 1, Received: 0, Lost: 1. 100% packets lost\n", output);
            // With nothing received, the CSV row shows 0.0 for min, max and average.
            Assert.EndsWith("Sended;Received;Lost;Min;Max;Average\n1;0;1;0.0;0.0;0.0\n", Run("-c", "1", "-W", "0.5", "--csv", "example.test", "127.0.0.3").Out);
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            var (output, code) = Run("example.test");
            // A single positional argument prints the usage text and exits with 255.
            Assert.Equal(255, code);
            Assert.StartsWith("Incorrect parameter count (too few or too many)\n\nUse:\n\tdnsping [options] domain_name name_server_ip\n\nValid options:\n", output);
            Assert.Contains("  -t, --type=VALUE           Query type [A, NS, TXT, SOA, MX, PTR, CNAME, ANY]\n", output);
        }

        [Fact]
        public void TrailingDotQueriesTheSameName()
        {
            var (output, _) = Run("-c", "1", "example.test.", "127.0.0.2");
            Assert.Contains("Reply from 127.0.0.2: example.test. A IN 60 4 192.0.2.1 time ", output);
        }
    }
}
