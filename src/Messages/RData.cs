/*
 * Represents the RDATA part of DNS resource records: an opaque byte block, a TXT string, and CNAME
 * and PTR domain names. It also defines the length-prefixed DnsLabel used for text and compression
 * pointers. The stream constructors take the shared MemoryStream and BinaryReader of the message
 * being parsed and consume bytes from the reader's current position. The byte-array constructors
 * parse a standalone buffer instead. Length reports how many bytes the data occupies, and
 * GetByteArray hands off to DnsLabel or DnsDomainName for the wire form.
 */
using System;
using System.IO;
using System.Text;
using System.Net;

namespace dnsping.Messages
{
	public class DnsRDataGeneric
	{
		private byte[] m_buffer;

		protected DnsRDataGeneric()
		{
		}

		/// <summary>
		/// Consumes up to count bytes from the reader; if the stream ends first, fewer are returned
		/// and Length reports the shorter size.
		/// </summary>
		public DnsRDataGeneric(int count, ref MemoryStream m, ref BinaryReader br)
		{
			m_buffer = br.ReadBytes(count);
		}

		public virtual byte[] GetByteArray()
		{
			return new byte[1];
		}
		public virtual int Length
		{

			get
			{
				// The protected constructor leaves the buffer null, so an instance built that way
				// reports 0.
				if (m_buffer == null)
				{
					return 0;
				}
				else
				{
					return m_buffer.Length;
				}
			}
		}

		public override string ToString()
		{
			return "DnsRDataGeneric with " + Length + " bytes of data";
		}
	}

	public class DnsRDataTXT : DnsRDataGeneric
	{
		private DnsLabel m_text;

		public DnsRDataTXT(DnsLabel text)
		{
			m_text = text;
		}

		public DnsRDataTXT(byte[] buffer)
		{
			m_text = new DnsLabel(buffer);
		}

		/// <summary>
		/// Takes every byte left in the stream, then parses only the first length-prefixed string
		/// from it; any bytes after that string are consumed but ignored.
		/// </summary>
		public DnsRDataTXT(ref MemoryStream m, ref BinaryReader br)
		{
			int count = Convert.ToInt32(m.Length - m.Position);
			byte[] buffer = br.ReadBytes(count);
			m_text = new DnsLabel(buffer);
		}

		public override byte[] GetByteArray()
		{
			if (m_text == null)
			{
				return null;
			}
			else
			{
				return m_text.GetByteArray();
			}
		}

		public override int Length
		{
			get
			{
				// The length prefix plus the text, or 2 if the label came from a compression
				// pointer.
				return m_text.BufferLength;
			}
		}

		public override string ToString()
		{
			return m_text.ToString();
		}
	}




	internal class DnsRDataCNAME : DnsRDataGeneric
	{
		private DnsDomainName m_dn;

		public DnsRDataCNAME(DnsDomainName dn)
		{
			m_dn = dn;
		}

		public DnsRDataCNAME(byte[] buffer)
		{
			m_dn = new DnsDomainName(buffer);
		}

		/// <summary>
		/// full_buffer is the whole message, passed so that DnsDomainName can resolve compression
		/// pointers; as with TXT, all remaining stream bytes are consumed.
		/// </summary>
		public DnsRDataCNAME(byte[] full_buffer, ref MemoryStream m, ref BinaryReader br)
		{
			int count = Convert.ToInt32(m.Length - m.Position);
			byte[] buffer = br.ReadBytes(count);
			m_dn = new DnsDomainName(buffer, full_buffer);
		}
		public override byte[] GetByteArray()
		{
			if (m_dn == null)
			{
				return null;
			}
			else
			{
				return m_dn.GetByteArray();
			}
		}

		public override int Length
		{
			get
			{
				return m_dn.Length;
			}
		}

		public override string ToString()
		{
			return m_dn.ToString();
		}
	}

	public class DnsLabel
	{
		/// <summary>
		/// The length prefix as it appears on the wire; a value of 0 leaves m_bLabel null.
		/// </summary>
		private byte m_length;
		private byte[] m_bLabel;
		private bool m_comprimida;

		public DnsLabel(string label)
		{
			m_length = (byte)label.Length;
			// An empty string leaves m_bLabel null, which both ToString and GetByteArray handle.
			if (m_length > 0)
			{
				m_bLabel = new byte[m_length];
				MemoryStream m = new MemoryStream(m_bLabel);
				BinaryWriter bw = new BinaryWriter(m);
				bw.Write(label.ToCharArray());
				bw.Close();
				m.Close();
			}
			m_comprimida = false;
		}

		public static DnsLabel ReadCompressedLabel(byte[] full_buffer, ref MemoryStream m, ref BinaryReader br)
		{
			// The byte is consumed either way, so when it is not a pointer, null is returned with
			// the stream one byte further on.
			byte pc = br.ReadByte();
			// Es una etiqueta comprimida
			if ((pc & 0xC0) == 0xC0)
			{
				// Retrocedemos para quitar la marca de compresión
				m.Position -= 1;
				// Example: bytes C0 0C read as 0xC00C. Clearing the top two bits gives offset 12,
				// which points just past the 12-byte header.
				// Sacamos la posición a la que apuntan
				short pos = IPAddress.NetworkToHostOrder(br.ReadInt16());
				// Quitamos la marca de compresión
				pos = (short)(pos ^ 0xC000);
				// Offsets at or past the end of the message are rejected before any copying.
				if (pos < 0 || pos >= full_buffer.Length)
				{
					throw new InvalidDataException("Compression pointer outside of message");
				}
				// Copies from the target offset to the end of the message. The DnsLabel
				// constructor then reads only the length byte there and that many following bytes.
				byte[] tmp = new byte[full_buffer.Length - pos];
				Array.Copy(full_buffer, pos, tmp, 0, tmp.Length);
				DnsLabel l = new DnsLabel(tmp);
				l.m_comprimida = true;
				return l;
			}
			return null;
		}

		public bool FromCompressedLable
		{
			get
			{
				return m_comprimida;
			}
		}

		public override string ToString()
		{
			if (m_bLabel == null)
			{
				return "";
			}
			else
			{
				return System.Text.Encoding.ASCII.GetString(m_bLabel);
			}
		}

		public DnsLabel(byte[] buffer)
		{
			MemoryStream m = new MemoryStream(buffer);
			BinaryReader br = new BinaryReader(m);
			// The first byte is the length. If the buffer ends early, BinaryReader returns fewer
			// bytes, while m_length keeps the declared value.
			m_length = br.ReadByte();
			m_bLabel = br.ReadBytes(m_length);
			br.Close();
			m.Close();
		}

		public byte[] GetByteArray()
		{
			// One extra byte holds the length prefix, so a label of length 5 gives a 6-byte
			// result.
			byte[] tmp = new byte[m_length + 1];
			MemoryStream m = new MemoryStream(tmp);
			BinaryWriter bw = new BinaryWriter(m);
			bw.Write(m_length);
			if (m_length > 0)
			{
				bw.Write(m_bLabel);
			}
			bw.Close();
			m.Close();
			return tmp;
		}

		public int BufferLength
		{
			get
			{
				// A compressed label occupies only its two-byte pointer in the record, whatever
				// the length of the text it points to.
				if (m_comprimida)
				{
					return 2;
				}
				else
				{
					return m_length + 1;
				}

			}
		}
	}


	public class DnsRDataPTR : DnsRDataGeneric
	{
		private const string m_sufix4 = "in-addr.arpa";

		private DnsDomainName m_dn;

		public DnsRDataPTR(DnsDomainName dn)
		{
			m_dn = dn;
		}

		public DnsRDataPTR(byte[] buffer)
		{
			m_dn = new DnsDomainName(buffer);
		}

		/// <summary>
		/// Same layout as the CNAME stream constructor: all remaining bytes, resolved against the
		/// full message.
		/// </summary>
		public DnsRDataPTR(byte[] full_buffer, ref MemoryStream m, ref BinaryReader br)
		{
			int count = Convert.ToInt32(m.Length - m.Position);
			byte[] buffer = br.ReadBytes(count);
			m_dn = new DnsDomainName(buffer, full_buffer);
		}
		public override byte[] GetByteArray()
		{
			if (m_dn == null)
			{
				return null;
			}
			else
			{
				return m_dn.GetByteArray();
			}
		}

		public override int Length
		{
			get
			{
				return m_dn.Length;
			}
		}

		public override string ToString()
		{
			return m_dn.ToString();
		}
	}
}
