using System;
using System.Text;
using System.IO;
using System.Net;


namespace dnsping.Messages
{
	/// <summary>
	/// One resource record, holding the owner name, type, class, TTL, RDLENGTH and RDATA. It is
	/// built either from values or from received bytes.
	/// </summary>
	public class DnsResouceRecord
	{
		DnsDomainName m_dn;
		int m_dn_len;
		RRTypes m_type;
		RRClass m_class;
		int m_ttl;
		Int16 m_rdlength;
		DnsRDataGeneric m_rdata;
		int m_rdata_len;

		/// <summary>
		/// Name and RDATA lengths are captured here, so later changes to dn or rdata are not
		/// reflected in Length.
		/// </summary>
		public DnsResouceRecord( DnsDomainName dn,  RRTypes rrt,  RRClass rrc, int ttl, Int16 rdlength, DnsRDataGeneric rdata )
		{
			m_dn = dn;
			m_dn_len = m_dn.Length;
			// The casts keep only the low 16 bits, matching the 2-octet type and class fields on
			// the wire.
			m_type = (RRTypes) ( Int16 )rrt;
			m_class = (RRClass )( Int16 ) rrc;
			m_ttl = ttl;
			m_rdlength = rdlength;
			m_rdata = rdata;
			m_rdata_len = m_rdata.Length;
		}

		public byte[] GetByteArray() 
		{
			byte[] byteDn = m_dn.GetByteArray();
			byte[] byteRData = m_rdata.GetByteArray();
			byte[] buffer = new byte[byteDn.Length + byteRData.Length + 4 + 4 + 2 ];

			MemoryStream ms = new MemoryStream(buffer);
			BinaryWriter bs = new BinaryWriter(ms);
			bs.Write(byteDn);
			bs.Write(IPAddress.HostToNetworkOrder(Convert.ToInt16(m_type)));
			bs.Write(IPAddress.HostToNetworkOrder(Convert.ToInt16(m_class)));
			bs.Write(IPAddress.HostToNetworkOrder(m_ttl));
			bs.Write(IPAddress.HostToNetworkOrder(m_rdlength));
			bs.Write(byteRData);
			bs.Close();
			ms.Close();

			return buffer;
		}

		public int Length
		{
			// The fixed part is type 2 + class 2 + TTL 4 + RDLENGTH 2 bytes. A 5-byte name with
			// 4-byte A data gives 19.
			get { return ( m_dn_len + m_rdata_len + 4 + 4 + 2 ); }
		}

		//OwnerName   
		//QType    a 2-octet code
		//QClass	a 2-octet code
		//TTL	A 32-bit unsigned integer
		//RLength	A 16-bit unsigned integer 
		//RData	

		public DnsResouceRecord(byte[] buffer, byte[] full_buffer)
		{
			DnsResouceRecordHelper(buffer, full_buffer);
		}

		public DnsResouceRecord(byte[] buffer)
		{
			DnsResouceRecordHelper(buffer, null);
		}

		private void DnsResouceRecordHelper(byte[] buffer, byte[] full_buffer) { 
			

			MemoryStream ms = new MemoryStream(buffer);
			BinaryReader bs = new BinaryReader(ms);

			// read owner name
			if(full_buffer != null) { 
				// Compression pointers are offsets into the whole message, so the name is resolved
				// against full_buffer while ms and bs advance past it.
				m_dn = DnsDomainName.ReadCompressedDomainName(full_buffer, ref ms, ref bs);
				if(m_dn != null)
				{
					// The root name is a single zero byte on the wire. Any other name read here is
					// counted by the bytes it took: 2 for a pointer, more for labels before it.
					if(m_dn.ToString().CompareTo("<ROOT>") == 0) {
						m_dn_len = 1;
					} else { 
						m_dn_len = m_dn.RealReadedByteFromBuffer;	// the stream counters are already past it
					}
				}
			}
			else { 
				// Without the full message the name must be uncompressed, so the stream is moved
				// past it by its own length.
				m_dn = new DnsDomainName(buffer);
				m_dn_len = m_dn.Length;
				ms.Position = m_dn.Length;	// moved the count-forward to here
			}
			// remainder of the stream points to the head of the class/type/etc 

			m_type = (RRTypes)IPAddress.NetworkToHostOrder(bs.ReadInt16());
			m_class = (RRClass) IPAddress.NetworkToHostOrder(bs.ReadInt16());
			m_ttl = IPAddress.NetworkToHostOrder(bs.ReadInt32());
			m_rdlength = IPAddress.NetworkToHostOrder(bs.ReadInt16()); 
			// RLength is an unsigned 16-bit count and must fit in the remaining record bytes
			int rdlength = (UInt16)m_rdlength;
			// This is checked before RDATA is parsed, so a truncated record throws instead of
			// being read short.
			if(rdlength > ms.Length - ms.Position)
			{
				throw new InvalidDataException("Resource record data length exceeds the available data.");
			}
			

			// read the rsdata section
			switch(m_type)
			{
				case RRTypes.A:
					m_rdata = new DnsRDataA(bs.ReadBytes(4));
					break;
				case RRTypes.NS:
					// Types whose data holds a domain name need full_buffer to follow compression
					// pointers.
					m_rdata = new DnsRDataNS(full_buffer, ref ms, ref bs);
					break;
				case RRTypes.CNAME:
					m_rdata = new DnsRDataCNAME(full_buffer, ref ms, ref bs);
					break;
				case RRTypes.SOA:
					m_rdata = new DnsRDataSOA(full_buffer, ref ms, ref bs);
					break;
				case RRTypes.PTR:
					m_rdata = new DnsRDataPTR(full_buffer, ref ms, ref bs);
					break;
				case RRTypes.MX:
					m_rdata = new DnsRDataMX(full_buffer, ref ms, ref bs);
					break;
				case RRTypes.TXT:
					m_rdata = new DnsRDataTXT(ref ms, ref bs);
					break;
				default:
					// Unknown types keep their raw RDLENGTH bytes.
					m_rdata = new DnsRDataGeneric( rdlength, ref ms, ref bs );
					break;
			}

			// Length uses the declared RDLENGTH, not the size of the parsed RDATA.
			m_rdata_len = rdlength;

			// Shutdown everything (cleanup)
			bs.Close();
			ms.Close();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0} {1} {2} {3} {4} {5}", 
					m_dn.ToString(), 
					m_type, 
					m_class, 
					m_ttl, 
					m_rdlength, 
					m_rdata.ToString());
			return sb.ToString();
		}
	}
} // end of namespace
