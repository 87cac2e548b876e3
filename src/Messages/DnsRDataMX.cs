/*
 * Parses and builds the data of a DNS MX record: a 16-bit preference in network byte order
 * followed by a domain name. Each constructor reads the preference first and treats the bytes
 * after it as the name. The two constructors that take the whole message pass it on to the name,
 * presumably so it can resolve compression pointers. GetByteArray and Length rebuild the same
 * layout.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace dnsping.Messages
{
	/// <summary>
	///	RFC 1035 3.3.9. MX RR
	/// </summary>
	public class DnsRDataMX : DnsRDataGeneric
	{
		Int16 m_preference;
		DnsDomainName m_dn;

		public DnsRDataMX(Int16 preference, DnsDomainName dn) { 
			m_preference = preference;
			m_dn = dn;
		}

		public DnsRDataMX(byte[] buffer) { 
			MemoryStream ms = new MemoryStream( buffer );
			BinaryReader br = new BinaryReader( ms );
			// Bytes 00 0A read as a little-endian Int16 give 0x0A00, which is swapped back here to
			// preference 10.
			m_preference = IPAddress.NetworkToHostOrder(br.ReadInt16());
			m_dn = new DnsDomainName(br.ReadBytes(buffer.Length-2));
			br.Close();
			ms.Close();
		}
		public DnsRDataMX (byte[] buffer, byte[] full_buffer) { 
			MemoryStream ms = new MemoryStream( buffer );
			BinaryReader br = new BinaryReader( ms );
			m_preference = IPAddress.NetworkToHostOrder(br.ReadInt16());
			byte[] bb = br.ReadBytes(buffer.Length - (int)ms.Position);
			m_dn = new DnsDomainName(bb, full_buffer);
			br.Close();
			ms.Close();
		}
		public DnsRDataMX(byte[] full_buffer, ref MemoryStream ms, ref BinaryReader br ) { 
			m_preference = IPAddress.NetworkToHostOrder(br.ReadInt16());
			// The name takes every byte from here to the end of the shared stream, so the stream
			// is left at its end.
			int len = (int)ms.Length - (int)ms.Position;
			byte[] bb = br.ReadBytes( len );
			m_dn = new DnsDomainName( bb, full_buffer );
		}

		public override byte[] GetByteArray()
		{
			// The fixed-size stream cannot grow, so the name's bytes must fit in m_dn.Length.
			byte[] buffer = new byte[2+m_dn.Length];
			MemoryStream ms = new MemoryStream(buffer);
			BinaryWriter bw = new BinaryWriter(ms);
			bw.Write(IPAddress.HostToNetworkOrder(m_preference));
			bw.Write(m_dn.GetByteArray());
			bw.Close();
			ms.Close();
			return buffer;
		}

		public override int Length
		{
			get
			{
				//fixed =2 + size of m_dn.Length
				return	(2 + m_dn.Length)	;
			}
		}

		public Int16 Preference
		{
			get { return m_preference; }
		}

		public DnsDomainName MX
		{
			get { return m_dn; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Pref: {0} {1}", m_preference, m_dn.ToString());
			return sb.ToString();
		}

	}
}
