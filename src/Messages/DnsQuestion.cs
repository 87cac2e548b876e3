/*
 * Models the question entry of a DNS message: a domain name followed by a 16-bit type and class.
 * It is either built from values for a query or parsed from bytes that start at the name. It is
 * written back as the name's bytes, then type and class in network byte order, so Length is the
 * name's Length plus 4.
 */
using System;

using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;

namespace dnsping.Messages
{
    public class DnsQuestion
    {
        private DnsDomainName m_dn;

        private RRQTypes m_qtype;

        private RRQClass m_qclass;

        public DnsQuestion(DnsDomainName qname, RRQTypes qtype, RRQClass qclass)
        {
            this.m_dn = qname;
            this.m_qtype = qtype;
            this.m_qclass = qclass;
        }

        /// <summary>
        /// The name is parsed without the whole message, so it must not use a compression pointer.
        /// Type is then read at the name's Length, e.g. offset 17, and class two bytes later at 19.
        /// </summary>
        public DnsQuestion(byte[] buffer)
        {
            this.m_dn = new DnsDomainName(buffer);

            MemoryStream m = new MemoryStream(buffer);
            BinaryReader br = new BinaryReader(m);

            m.Position += this.m_dn.Length;

            this.m_qtype = (RRQTypes)IPAddress.NetworkToHostOrder(br.ReadInt16());
            this.m_qclass = (RRQClass)IPAddress.NetworkToHostOrder(br.ReadInt16());

            br.Close();
            m.Close();
        }

        public byte[] GetByteArray()
        {
            byte[] qname_bytes = this.QName.GetByteArray();
            // Two bytes each for type and class after the name.
            byte[] buffer = new byte[qname_bytes.Length + 2 + 2];

            MemoryStream m = new MemoryStream(buffer);

            BinaryWriter bw = new BinaryWriter(m);

            bw.Write(qname_bytes);
            // Convert.ToInt16 fits every RRQTypes and RRQClass value, the largest being 0xFF.
            bw.Write(IPAddress.HostToNetworkOrder(Convert.ToInt16(this.QType)));
            bw.Write(IPAddress.HostToNetworkOrder(Convert.ToInt16(this.QClass)));

            bw.Close();
            m.Close();

            return buffer;
        }
        
        public Int32 Length
        {
            get
            {
                return this.m_dn.Length + 2 + 2;
            }
        }

        public RRQTypes QType
        {
            get
            {
                return this.m_qtype;
            }
            set
            {
                this.m_qtype = value;
            }
        }

        public RRQClass QClass
        {
            get
            {
                return this.m_qclass;
            }
            set
            {
                this.m_qclass = value;
            }
        }

        public DnsDomainName QName
        {
            get
            {
                return this.m_dn;
            }
            set
            {
                this.m_dn = value;
            }
        }

        public override string ToString()
        {
            StringBuilder strDisplay = new StringBuilder();

            strDisplay.AppendFormat("{0} {1} {2}",this.QName, this.QType, this.QClass);

            return strDisplay.ToString();
        }

    }
}
