/*
 * Record data holding one domain name, built from a name object or parsed from bytes, with the
 * whole message supplied when pointers must be followed.
 */
using System.IO;
using System.Net.Sockets;


namespace dnsping.Messages
{
    public class DnsRDataNS : DnsRDataGeneric
    {
        private DnsDomainName m_dn;
        

        public DnsRDataNS(DnsDomainName dn)
        {
            this.m_dn = dn;
        }

        public DnsRDataNS(byte[] buffer)
        {
            this.m_dn = new DnsDomainName(buffer);
        }

        /// <summary>
        /// Takes every byte left in the stream, leaving the stream at its end. The name reads only
        /// as far as it needs and resolves pointers against full_buffer.
        /// </summary>
        public DnsRDataNS(byte[] full_buffer, ref MemoryStream m, ref BinaryReader br)
        {
            int length = (int)m.Length - (int)m.Position;

            byte[] buffer = br.ReadBytes(length);

            this.m_dn = new DnsDomainName(buffer, full_buffer);
        }

        public override byte[] GetByteArray()
        {
            if ( this.m_dn != null) {
                return this.m_dn.GetByteArray();
            }
            else return null;
        }

        public override int Length
        {
            get
            {
                return this.m_dn.Length;
            }
        }


        public override string ToString()
        {            
            return this.m_dn.ToString();            
        }
    }
}
