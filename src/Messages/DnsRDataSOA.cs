/*
 * Holds start-of-authority record data: two domain names followed by five 32-bit numbers. Parsing
 * reads the first name and uses its RealReadedByteFromBuffer to find where the second begins. It
 * then reads the five values after the second name, in network byte order; either name may use
 * pointers into the whole message. Serialization writes both names uncompressed, so Length and
 * GetByteArray agree with each other but can differ from the byte count that was parsed.
 */
using System;

using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;

namespace dnsping.Messages
{
    public class DnsRDataSOA : DnsRDataGeneric
    {
        private DnsDomainName m_mname; // The primary nameserver for the given zone.

        private DnsDomainName m_rname; // The person responsible for this zone.

        private int m_serial; // The serial number of the original copy of the zone.

        private int m_refresh_zone_interval; // The time interval before the zone should be refreshed.

        private int m_retry_interval_if_refresh_fail; // The time interval that should elapse before a failed request should be retried.

        private int m_expire; // The upper limit on the time interval that can elapse before the zone is no longer authoritative.

        private int m_min_ttl_field; // The minimum TTL value that should be exported with any RR from this zone.

        public DnsRDataSOA(DnsDomainName primary_nameserver, DnsDomainName mailbox, Int32 serial, Int32 refresh_zone_interval, Int32 retry_interval_if_refresh_fail, Int32 expire, Int32 min_ttl_field)
        {
            this.m_mname = primary_nameserver;
            this.m_rname = mailbox;
            this.m_serial = serial;
            this.m_refresh_zone_interval = refresh_zone_interval;
            this.m_retry_interval_if_refresh_fail = retry_interval_if_refresh_fail;
            this.m_expire = expire;
            this.m_min_ttl_field = min_ttl_field;
        }

        public DnsRDataSOA(byte[] buffer)
        {
            MemoryStream m = new MemoryStream(buffer);

            BinaryReader br = new BinaryReader(m);

            this.m_mname = new DnsDomainName();
        }

        public DnsRDataSOA(byte[] buffer, byte[] full_buffer)
        {
            this.DnsRDataSOAHelper(buffer, full_buffer);
        }

        private void DnsRDataSOAHelper(byte[] buffer, byte[] full_buffer)
        {
            MemoryStream m = new MemoryStream(buffer);

            BinaryReader br = new BinaryReader(m);

            // Parsed from buffer[0], with the whole message for pointers.
            this.m_mname = new DnsDomainName(buffer, full_buffer);

            // Moves past the bytes the first name actually took (a pointer counts 2), not past its
            // expanded Length.
            m.Position += this.m_mname.RealReadedByteFromBuffer;

            long offset = m.Position;

            // Ahora le quito del buffer de buffer, la primera parte que acabo de leer y pillo el resto

            byte[] tmp_buffer = br.ReadBytes(buffer.Length - this.m_mname.RealReadedByteFromBuffer);

            // ReadBytes moved the stream to the end, so it returns to the start of the second
            // name.
            m.Position = offset;

            // The second name is parsed from its own copy, again with the whole message for
            // pointers.
            this.m_rname = new DnsDomainName(tmp_buffer, full_buffer);

            // The stream now sits on the serial. Example: a first name of 4 label bytes plus a
            // pointer takes 6 bytes and a second that is only a pointer takes 2, so the five
            // values start at offset 8 and end at 28.
            m.Position += this.m_rname.RealReadedByteFromBuffer;

            this.m_serial = IPAddress.NetworkToHostOrder(br.ReadInt32());
            this.m_refresh_zone_interval = IPAddress.NetworkToHostOrder(br.ReadInt32());
            this.m_retry_interval_if_refresh_fail = IPAddress.NetworkToHostOrder(br.ReadInt32());
            this.m_expire = IPAddress.NetworkToHostOrder(br.ReadInt32());
            this.m_min_ttl_field = IPAddress.NetworkToHostOrder(br.ReadInt32());


            br.Close();
            m.Close();
        }
        /// <summary>
        /// Copies the rest of the stream, leaving the stream at its end, and parses from that copy.
        /// </summary>
        public DnsRDataSOA(byte[] full_buffer, ref MemoryStream m, ref BinaryReader br)
        {
            int length = (int)m.Length - (int)m.Position;

            byte[] buffer = br.ReadBytes(length);

            this.DnsRDataSOAHelper(buffer, full_buffer);
        }

        public override string ToString()
        {
            StringBuilder strDisplay = new StringBuilder();

            strDisplay.AppendFormat("Pri. NS: {0}, Mail: {1}, SN: {2}, Refresh: {3}, Retry: {4}, Expire: {5}, Min. TTL: {6}",m_mname.ToString(),
                                                                                                                                                                                m_rname.ToString(),
                                                                                                                                                                                m_serial,
                                                                                                                                                                                m_refresh_zone_interval,
                                                                                                                                                                                m_retry_interval_if_refresh_fail,
                                                                                                                                                                                m_expire,
                                                                                                                                                                                m_min_ttl_field);

            return strDisplay.ToString();
        }

        public override int Length
        {
            get
            {
                // 20 bytes for the five 32-bit values, plus both names at their expanded,
                // uncompressed length.
                return (this.m_mname.Length + this.m_rname.Length + 20);
            }
        }

        /// <summary>
        /// The array is sized by Length, which matches what is written: both names uncompressed,
        /// then the five values in network byte order.
        /// </summary>
        public override byte[] GetByteArray()
        {
            byte[] buffer = new byte[this.Length];

            MemoryStream m = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(m);

            bw.Write(m_mname.GetByteArray());
            bw.Write(m_rname.GetByteArray());
            bw.Write(IPAddress.HostToNetworkOrder(this.m_serial));
            bw.Write(IPAddress.HostToNetworkOrder(this.m_refresh_zone_interval));
            bw.Write(IPAddress.HostToNetworkOrder(this.m_retry_interval_if_refresh_fail));
            bw.Write(IPAddress.HostToNetworkOrder(this.m_expire));
            bw.Write(IPAddress.HostToNetworkOrder(this.m_min_ttl_field));

            bw.Close();
            m.Close();

            return buffer;
        }
    }
}
