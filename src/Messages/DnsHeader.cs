/*
 * Builds and parses the fixed 12-byte DNS message header: an identifier, a two-byte flags word
 * held in a DnsHeaderFlags, and four section counts. Fields are kept in host order. The byte-array
 * constructor converts each 16-bit field from big-endian as it reads it. GetByteArray converts
 * them back and writes them in the same order, so a parsed header serialises back to the same
 * bytes.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace dnsping.Messages
{
	public class DnsHeader
	{

        public enum Opcode : byte { QUERY = 0, IQUERY = 1, STATUS = 2 };

        public enum Rcode : byte { OK = 0, Format_Error = 1, Server_Failure = 2, Name_Error = 3, Not_Implemented = 4, Refused = 5 };



		private Int16 m_id;

		private DnsHeaderFlags m_flags;

		/// <summary>
		/// The counts are signed, so a wire value above 32767 reads back as negative, but its bits
		/// still come back unchanged through GetByteArray.
		/// </summary>
		private Int16 m_qdcount;

		private Int16 m_ancount;

		private Int16 m_nscount;

		private Int16 m_arcount;

		public DnsHeader(Int16 id, bool qr, DnsHeader.Opcode opcode, bool aa, bool tc, bool rd, bool ra, byte z, DnsHeader.Rcode rcode, Int16 qdcount, Int16 ancount, Int16 nscount, Int16 arcount)
		{
			m_id = id;

			m_flags = new DnsHeaderFlags();
			m_flags.QR = qr;
			m_flags.OPCODE = opcode;
			m_flags.AA = aa;
			m_flags.TC = tc;
			m_flags.RD = rd;
			m_flags.RA = ra;
			m_flags.Z = z;
			m_flags.RCODE = rcode;

			m_qdcount = qdcount;
			m_ancount = ancount;
			m_nscount = nscount;
			m_arcount = arcount;
		}

		/// <summary>
		/// Reads only the first 12 bytes of the buffer. For example, bytes 12 34 01 00 give ID
		/// 0x1234 and flags 0x0100, which sets only RD.
		/// </summary>
		public DnsHeader(byte[] buffer)
		{

			MemoryStream m = new MemoryStream(buffer);
			BinaryReader br = new BinaryReader(m);

			m_id = IPAddress.NetworkToHostOrder(br.ReadInt16());
			
			// The cast to UInt16 keeps the bit pattern when the QR bit makes the Int16 negative.
			m_flags = new DnsHeaderFlags((UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16()));

			m_qdcount = IPAddress.NetworkToHostOrder(br.ReadInt16());
			m_ancount = IPAddress.NetworkToHostOrder(br.ReadInt16());
			m_nscount = IPAddress.NetworkToHostOrder(br.ReadInt16());
			m_arcount = IPAddress.NetworkToHostOrder(br.ReadInt16());

			br.Close();
			m.Close();
		}

		public byte[] GetByteArray()
		{
			byte[] buffer = new byte[Length];
			MemoryStream m = new MemoryStream(buffer);
			BinaryWriter bw = new BinaryWriter(m);

			bw.Write(IPAddress.HostToNetworkOrder(ID));

			// The flags are cast to Int16 so that HostToNetworkOrder can swap them, and the
			// unchecked cast keeps the QR top bit.
			Int16 flags = IPAddress.HostToNetworkOrder((Int16)Flags.Flags);
			bw.Write(flags);

			bw.Write(IPAddress.HostToNetworkOrder(QDCount));
			bw.Write(IPAddress.HostToNetworkOrder(AnswerCount));
			bw.Write(IPAddress.HostToNetworkOrder(AuthorityCount));
			bw.Write(IPAddress.HostToNetworkOrder(AdditionalCount));

			bw.Close();
			m.Close();

			return buffer;
		}

		public int Length
		{
			get
			{
				// Ten bytes for the ID and the four counts, plus the two-byte flags word, give 12
				// in total.
				return 10 + m_flags.Length;
			}
		}

		public Int16 ID
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		/// <summary>
		/// Returns the live instance, so any flag set through it changes what GetByteArray writes.
		/// </summary>
		public DnsHeaderFlags Flags
		{
			get
			{
				return m_flags;
			}

		}

		public Int16 QDCount
		{
			get
			{
				return m_qdcount;
			}
			set
			{
				m_qdcount = value;
			}
		}

		public Int16 AnswerCount
		{
			get
			{
				return m_ancount;
			}
			set
			{
				m_ancount = value;
			}
		}


		public Int16 AuthorityCount
		{
			get
			{
				return m_nscount;
			}
			set
			{
				m_nscount = value;
			}
		}

		public Int16 AdditionalCount
		{
			get
			{
				return m_arcount;
			}
			set
			{
				m_arcount = value;
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("ID: 0x{0:X}\n{1}\n#Questions: {2} #Answers: {3} #Authorities: {4} #Additionals: {5}", ID, Flags.ToString(), QDCount, AnswerCount, AuthorityCount, AdditionalCount);
			return sb.ToString();
		}
	}
}
