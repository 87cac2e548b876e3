using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace dnsping.Tests
{
    /// <summary>
    /// A name server on 127.0.0.2 port 53 that answers every query the way a real one does:
    /// owner names as compression pointers to the question (C0 0C).
    /// </summary>
    public sealed class Responder : IDisposable
    {
        public readonly List<byte[]> Queries = new List<byte[]>();
        private readonly UdpClient m_udp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 53));

        public Responder()
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        byte[] query = m_udp.Receive(ref from);
                        lock (Queries) Queries.Add(query);
                        byte[] reply = Reply(query);
                        m_udp.Send(reply, reply.Length, from);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The query's header and question with QR set and RD copied; a name starting with "missing"
        /// gets Name_Error and no records, any other an answer of the asked type (AAAA for ANY),
        /// an NS authority and an A additional whose owner points into the NS data.
        /// </summary>
        public static byte[] Reply(byte[] query)
        {
            List<byte> b = new List<byte>(query);
            b[2] = (byte)(0x80 | (query[2] & 0x01));
            if (query[13] == 'm')
            {
                b[3] = 3;
                return b.ToArray();
            }
            b[7] = 1; b[9] = 1; b[11] = 1;
            int type = (query[query.Length - 4] << 8) | query[query.Length - 3];
            Record(b, new byte[] { 0xC0, 0x0C }, type == 255 ? 28 : type);
            byte ns_data = (byte)(b.Count + 12);
            Record(b, new byte[] { 0xC0, 0x0C }, 2);
            Record(b, new byte[] { 0xC0, ns_data }, 1);
            return b.ToArray();
        }

        private static void Record(List<byte> b, byte[] owner, int type)
        {
            byte[] data = Data(type);
            b.AddRange(owner);
            b.AddRange(new byte[] { 0, (byte)type, 0, 1, 0, 0, 0, 60, 0, (byte)data.Length });
            b.AddRange(data);
        }

        private static byte[] Data(int type)
        {
            switch (type)
            {
                case 1: return new byte[] { 192, 0, 2, 1 };
                case 2: return Name("ns1");
                case 5: return Name("www");
                case 12: return Name("host");
                case 15: return Concat(new byte[] { 0, 10 }, Name("mail"));
                case 16: return Concat(new byte[] { 11 }, Encoding.ASCII.GetBytes("hello world"));
                case 6: return Concat(Name("ns1"), Name("admin"), Int(2026121301), Int(3600), Int(600), Int(86400), Int(300));
                default: return IPAddress.Parse("2001:db8::1").GetAddressBytes();
            }
        }

        /// <summary>One label followed by a pointer to the question's name.</summary>
        private static byte[] Name(string label)
        {
            return Concat(new byte[] { (byte)label.Length }, Encoding.ASCII.GetBytes(label), new byte[] { 0xC0, 0x0C });
        }

        private static byte[] Int(int value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }

        private static byte[] Concat(params byte[][] parts)
        {
            List<byte> all = new List<byte>();
            foreach (byte[] p in parts) all.AddRange(p);
            return all.ToArray();
        }

        public void Dispose()
        {
            m_udp.Close();
        }
    }
}
