/*
 * Record data holding one IP address, built from text or from raw bytes and written back as the
 * address bytes.
 */
using System.Net;
using System.Net.Sockets;

namespace dnsping.Messages
{
    public class DnsRDataA : DnsRDataGeneric
    {
        private IPAddress m_ip;

        public DnsRDataA(string IP)
        {
            this.m_ip = IPAddress.Parse(IP);
        }

        /// <summary>
        /// IPAddress takes 4 bytes as IPv4 and 16 as IPv6; other lengths throw.
        /// </summary>
        public DnsRDataA(byte[] buffer)
        {
            this.m_ip = new IPAddress(buffer);
        }

        public override byte[] GetByteArray()
        {
            if (this.m_ip != null)
            {
                return this.m_ip.GetAddressBytes();
            }
            else return null;
        }

        /// <summary>
        /// Follows the address family: 4 for IPv4, 16 for IPv6, and 0 for any other family or no
        /// address.
        /// </summary>
        public override int Length
        {
            get
            {
                if (this.m_ip != null)
                {
                    if (this.m_ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return 4;
                    }

                    if (this.m_ip.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        return 16;
                    }

                    return 0;
                }

                return 0;
            }
        }

        public override string ToString()
        {            
            return this.m_ip.ToString();            
        }
    }
}
