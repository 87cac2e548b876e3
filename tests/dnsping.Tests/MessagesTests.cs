/*
 * Checks the message classes on raw bytes: parsing a reply built by the test responder, writing a
 * composed message byte for byte and reading it back, following and rejecting compression
 * pointers, rejecting an overlong RDLENGTH, and packing header flag bits. Query builds the ID 7
 * question for example.test that several tests serialise or pass to Responder.Reply.
 */
using System;
using System.IO;
using dnsping.Messages;
using Xunit;

namespace dnsping.Tests
{
    public class MessagesTests
    {
        /// <summary>
        /// RD is the only flag set and there is one question, so the header serialises to flag
        /// bytes 01 00, as the last assertion in HeaderFlagBits shows.
        /// </summary>
        private static DnsMessages Query(RRQTypes type)
        {
            DnsMessages m = new DnsMessages();
            m.Header = new DnsHeader(7, false, DnsHeader.Opcode.QUERY, false, false, true, false, 0, DnsHeader.Rcode.OK, 1, 0, 0, 0);
            m.Question = new DnsQuestion(new DnsDomainName("example.test"), type, RRQClass.IN);
            return m;
        }

        [Fact]
        public void ParsesAReceivedMessage()
        {
            // Reply writes owner names as C0 0C pointers, so this parse must resolve compression
            // back to offset 12 in every section.
            DnsMessages r = new DnsMessages(Responder.Reply(Query(RRQTypes.SOA).GetByteArray()));
            Assert.Equal(7, r.Header.ID);
            Assert.True(r.Header.Flags.RD);
            Assert.Equal("example.test. SOA IN 60 34 Pri. NS: ns1.example.test., Mail: admin.example.test., SN: 2026121301, Refresh: 3600, Retry: 600, Expire: 86400, Min. TTL: 300", r.Answers[0].ToString());
            Assert.EndsWith("AUTHORITIES\nexample.test. NS IN 60 6 ns1.example.test.\n\nADDITIONALS\nns1.example.test. A IN 60 4 192.0.2.1\n", r.ToString());
        }

        [Fact]
        public void ComposesAMessageWithRecords()
        {
            DnsMessages m = new DnsMessages();
            m.Header = new DnsHeader(7, true, DnsHeader.Opcode.QUERY, true, false, false, false, 0, DnsHeader.Rcode.OK, 1, 1, 0, 0);
            m.Question = new DnsQuestion(new DnsDomainName("example.test"), RRQTypes.A, RRQClass.IN);
            m.AnswerAdd = new DnsResouceRecord(new DnsDomainName("example.test"), RRTypes.A, RRClass.IN, 60, 4, new DnsRDataA("192.0.2.1"));
            // The uncompressed name takes 1+7+1+4+1 = 14 bytes and is expected in full at both
            // offset 12 (question) and offset 30 (answer).
            byte[] name = { 7, (byte)'e', (byte)'x', (byte)'a', (byte)'m', (byte)'p', (byte)'l', (byte)'e', 4, (byte)'t', (byte)'e', (byte)'s', (byte)'t', 0 };
            byte[] expected = new byte[58];
            // 0x84 is QR (0x80) plus AA (0x04).
            new byte[] { 0, 7, 0x84, 0, 0, 1, 0, 1, 0, 0, 0, 0 }.CopyTo(expected, 0);
            name.CopyTo(expected, 12);
            new byte[] { 0, 1, 0, 1 }.CopyTo(expected, 26);
            name.CopyTo(expected, 30);
            // Type A, class IN, TTL 60, RDLENGTH 4 and the address make 14 bytes, so 44 + 14 = 58.
            new byte[] { 0, 1, 0, 1, 0, 0, 0, 60, 0, 4, 192, 0, 2, 1 }.CopyTo(expected, 44);
            Assert.Equal(58, m.Length);
            Assert.Equal(expected, m.GetByteArray());
            DnsResouceRecord parsed = new DnsMessages(expected).Answers[0];
            // 28 is the 14-byte name, 10 fixed bytes and 4 data bytes.
            Assert.Equal(("example.test. A IN 60 4 192.0.2.1", 28), (parsed.ToString(), parsed.Length));
        }

        [Fact]
        public void CompressionPointers()
        {
            byte[] full = Query(RRQTypes.A).GetByteArray();
            // Label ns1 is followed by a pointer to offset 12 of the query, where example.test
            // begins.
            DnsDomainName followed = new DnsDomainName(new byte[] { 3, (byte)'n', (byte)'s', (byte)'1', 0xC0, 0x0C }, full);
            Assert.Equal("ns1.example.test.", followed.ToString());
            // Length counts the expanded name (4 + 14 = 18), while RealReadedByteFromBuffer counts
            // only the 6 bytes read before the jump.
            Assert.Equal(18, followed.Length);
            Assert.Equal(6, followed.RealReadedByteFromBuffer);

            byte[] loop = new byte[14];
            // A pointer at offset 12 that targets offset 12 itself must be reported as a loop.
            loop[12] = 0xC0; loop[13] = 0x0C;
            Assert.Contains("loop", Assert.Throws<InvalidDataException>(() => new DnsDomainName(new byte[] { 0xC0, 0x0C }, loop)).Message);
            // Offset 0x40 (64) lies past the end of the 30-byte query.
            Assert.Contains("outside", Assert.Throws<InvalidDataException>(() => new DnsDomainName(new byte[] { 0xC0, 0x40 }, full)).Message);
        }

        [Fact]
        public void RdlengthPastTheDataIsRejected()
        {
            byte[] full = Responder.Reply(Query(RRQTypes.A).GetByteArray());
            // The answer starts after the 12-byte header and the 18-byte question. Its 16 bytes
            // are the pointer, type, class, TTL, RDLENGTH and 4 data bytes.
            byte[] record = new byte[16];
            Array.Copy(full, 30, record, 0, 16);
            // This sets RDLENGTH's low byte to 5, although only 4 data bytes follow.
            record[11] = 5;
            Assert.Throws<InvalidDataException>(() => new DnsResouceRecord(record, full));
        }

        [Fact]
        public void HeaderFlagBits()
        {
            // 0x85 is QR, opcode 0, AA and RD. 0x83 is RA with RCODE 3.
            DnsHeaderFlags f = new DnsHeaderFlags(new byte[] { 0x85, 0x83 });
            Assert.Equal((true, DnsHeader.Opcode.QUERY, true, false, true, true, DnsHeader.Rcode.Name_Error), (f.QR, f.OPCODE, f.AA, f.TC, f.RD, f.RA, f.RCODE));
            Assert.Equal("Flags: 0x8583 => Response QUERY AA - RD RA 0 Name_Error", f.ToString());
            Assert.Equal(new byte[] { 0x85, 0x83 }, f.GetByteArray());
            // Flag byte 0x12 holds opcode 2 in bits 3-6 and TC in bit 1. Byte 0x02 is RCODE 2.
            DnsHeader h = new DnsHeader(new byte[] { 0x12, 0x34, 0x12, 0x02, 0, 1, 0, 2, 0, 3, 0, 4 });
            Assert.Equal((0x1234, false, DnsHeader.Opcode.STATUS, true, DnsHeader.Rcode.Server_Failure, 2, 3, 4), (h.ID, h.Flags.QR, h.Flags.OPCODE, h.Flags.TC, h.Flags.RCODE, h.AnswerCount, h.AuthorityCount, h.AdditionalCount));
            Assert.Equal(new byte[] { 0, 7, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 }, Query(RRQTypes.A).Header.GetByteArray());
        }
    }
}
