using System;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using System.IO;

namespace dnsping.Messages
{
	/// <summary>
	/// The 16 header flag bits are held in a BitVector32, with each field as a section.
	/// </summary>
	public class DnsHeaderFlags
	{
		private BitVector32 m_BitVector;

		private BitVector32.Section m_qr;

		private BitVector32.Section m_opcode;

		private BitVector32.Section m_aa;

		private BitVector32.Section m_tc;

		private BitVector32.Section m_rd;

		private BitVector32.Section m_ra;

		private BitVector32.Section m_z;

		private BitVector32.Section m_rcode;

		public byte[] GetByteArray()
		{
			byte[] buffer = new byte[Length];
			MemoryStream m = new MemoryStream(buffer);
			BinaryWriter bw = new BinaryWriter(m);

			// Creamos un Int16 donde pondremos los flags
			// (el cast conserva los bits aunque QR lo deje negativo)
			// y lo pasamos a Big-endian, pues BinaryWriter
			// escribe en Little-endian
			bw.Write(IPAddress.HostToNetworkOrder((Int16)m_BitVector.Data));
			bw.Close();
			m.Close();

			return buffer;
		}

		/// <summary>
		/// The value must already be in host order, with QR as its top bit.
		/// </summary>
		public DnsHeaderFlags(UInt16 flags)
		{
			m_BitVector = new BitVector32(flags);
			CrearSecciones();
		}

		// El vector entra en Big-endian
		public DnsHeaderFlags(byte[] buffer)
		{
			
			MemoryStream m = new MemoryStream(buffer);
			BinaryReader br = new BinaryReader(m);

			// Pasamos el big-endian a Little-endian por ser la 
			// representación natural de BitVector
			UInt16 value = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());

			br.Close();
			m.Close();

			m_BitVector = new BitVector32(value);
			CrearSecciones();
		}

		public DnsHeaderFlags() 
		{
			m_BitVector = new BitVector32(0);
			CrearSecciones();
		}

		// Creamos las secciones a partir del bit menos significativo
		// CUIDADO, pues aunque, en los cálculos se usan Int16, al final
		// la representación se hace en big-endian. Pero como va reflejado
		// el nombre de los campos según aparecen en la especificación
		// no hay por qué cambiarlo
		private void CrearSecciones()
		{
			// The order sets the bit positions: RCODE 0-3, Z 4-6, RA 7, RD 8, TC 9, AA 10, OPCODE
			// 11-14, QR 15. For example, 0x8180 gives QR=1, RD=1, RA=1 and RCODE=0.
			m_rcode = BitVector32.CreateSection(0xF);
			m_z = BitVector32.CreateSection(0x7, m_rcode);
			m_ra = BitVector32.CreateSection(0x1, m_z);
			m_rd = BitVector32.CreateSection(0x1, m_ra);
			m_tc = BitVector32.CreateSection(0x1, m_rd);
			m_aa = BitVector32.CreateSection(0x1, m_tc);
			m_opcode = BitVector32.CreateSection(0xF, m_aa);
			m_qr = BitVector32.CreateSection(0x1, m_opcode);
		}

        public UInt16 Flags
        {
            get
            {
                // Only the lower 16 bits are ever set through the sections, so Data fits in a
                // UInt16.
                return Convert.ToUInt16(m_BitVector.Data);
            }
        }

		public int Length
		{
			get
			{
				// Son dos bytes
				return 2;
			}
		}

		/// <summary>
		/// Query and Response read the same QR bit: 0 means a query and 1 means a response.
		/// </summary>
		public bool Query
		{
			get
			{
				return m_BitVector[m_qr] == 0;
			}
			set
			{
				if (value == false)
				{
					m_BitVector[m_qr] = 1;
				}
				else if (value == true)
				{
					m_BitVector[m_qr] = 0;
				}
			}
		}

		public bool Response
		{
			get
			{
				return m_BitVector[m_qr] == 1;
			}
			set
			{
				if (value == false)
				{
					m_BitVector[m_qr] = 0;
				}
				else if (value == true)
				{
					m_BitVector[m_qr] = 1;
				}
			}
		}

		public bool QR
		{
			get
			{
				return Convert.ToBoolean(m_BitVector[m_qr]);
			}
			set
			{
				if (value == true)
				{
					Response = true;
				}
				else
				{
					Query = true;
				}
			}
		}

		public DnsHeader.Opcode OPCODE
		{
			get
			{
				return (DnsHeader.Opcode)m_BitVector[m_opcode];
			}
			set
			{
				m_BitVector[m_opcode] = (int)value;
			}
		}

		public bool AA
		{
			get
			{
				return Convert.ToBoolean(m_BitVector[m_aa]);
			}
			set
			{
				m_BitVector[m_aa] = Convert.ToByte(value);
			}
		}


		public bool TC
		{
			get
			{
				return Convert.ToBoolean(m_BitVector[m_tc]);
			}
			set
			{
				m_BitVector[m_tc] = Convert.ToByte(value);
			}
		}

		public bool RD
		{
			get
			{
				return Convert.ToBoolean(m_BitVector[m_rd]);
			}
			set
			{
				m_BitVector[m_rd] = Convert.ToByte(value);
			}
		}

		public bool RA
		{
			get
			{
				return Convert.ToBoolean(m_BitVector[m_ra]);
			}
			set
			{
				m_BitVector[m_ra] = Convert.ToByte(value);
			}
		}

		public byte Z
		{
			get
			{
				return (byte)m_BitVector[m_z];
			}
			set
			{
				m_BitVector[m_z] = value;
			}
		}

		public DnsHeader.Rcode RCODE
		{
			get
			{
				return (DnsHeader.Rcode)m_BitVector[m_rcode];
			}
			set
			{
				m_BitVector[m_rcode] = (int)value;
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Z is always printed as a literal "0", whatever its stored value.
			sb.AppendFormat("Flags: 0x{0:X} => {1} {2} {3} {4} {5} {6} {7} {8}", Flags, Query ? "Request" : "Response", OPCODE, AA ? "AA" : "-", TC ? "TM" : "-", RD ? "RD" : "-", RA ? "RA" : "-", "0", RCODE);

			return sb.ToString();
		}
	
	}
}
