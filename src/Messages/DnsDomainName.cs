/*
 * Holds a DNS domain name as an ordered list of labels, built from dotted text or from wire bytes,
 * and written back as uncompressed label bytes. Wire parsing walks length-prefixed labels. On a
 * compression pointer it hands off to ReadCompressedDomainName, which parses the name at the
 * pointed offset of the whole message; the two parts are then joined as text and reparsed. A list
 * of visited offsets travels through that recursion, so a pointer cycle throws instead of looping.
 * RealReadedByteFromBuffer records how many bytes the name took in its own buffer, which callers
 * use to step past it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Text;



namespace dnsping.Messages
{
    public class DnsDomainName
    {
        /// <summary>
        /// Labels in wire order; a complete name ends with an empty label, and the root name is
        /// that label alone.
        /// </summary>
        private List<DnsLabel> m_labels;

        private byte[] m_ref_to_domain_header_buffer;

        /// <summary>
        /// Bytes this name used in the buffer it was parsed from: the labels up to and including
        /// the zero byte, or up to a pointer plus 2 for the pointer. Bytes reached through the
        /// pointer are not counted.
        /// </summary>
        private Int32 m_real_readed_bytes_from_buffer;

        public DnsDomainName()
        {
            this.AppendLabel(new DnsLabel(""));       
        }

        public DnsDomainName(string domain)
        {
            this.ParseDomainString(domain);
        }

        private void ParseDomainString(string domain)
        {
            string[] labels = domain.Split(new char[] { '.' });

            foreach (string label in labels)
            {
                this.AppendLabel(label);
            }

            // A name without a trailing dot still gets its terminating empty label here; for "" or
            // a name ending in "." the split already produced it.
            if ((domain.CompareTo("") != 0) && !domain.EndsWith("."))
            {
                this.AppendLabel(new DnsLabel(""));
            }
        }

        public void SetDomainHeaderBufferRef(ref byte[] buffer_ref)
        {
            this.m_ref_to_domain_header_buffer = buffer_ref;
        }

        /// <summary>
        /// Parses a name starting at buffer[0]; full_buffer is the whole message, needed only when
        /// a compression pointer must be followed.
        /// </summary>
        public DnsDomainName(byte[] buffer, byte[] full_buffer)
        {
            this.DnsDomainNameHelper(buffer, full_buffer);
        }

        /// <summary>
        /// Without the whole message, any compression pointer in the name makes
        /// ReadCompressedDomainName throw InvalidDataException.
        /// </summary>
        public DnsDomainName(byte[] buffer)
        {
            this.DnsDomainNameHelper(buffer, null);
        }

        /// <summary>
        /// Shares followed_offsets with the caller, so offsets visited anywhere in one pointer
        /// chain are remembered.
        /// </summary>
        private DnsDomainName(byte[] buffer, byte[] full_buffer, List<Int32> followed_offsets)
        {
            this.DnsDomainNameHelper(buffer, full_buffer, followed_offsets);
        }


        /// <summary>
        /// Reads a name at the stream's position and leaves the stream just after the bytes it
        /// occupied: 2 for a leading pointer, otherwise the labels up to the zero byte or a
        /// pointer.
        /// </summary>
        public static DnsDomainName ReadCompressedDomainName(byte[] full_buffer, ref MemoryStream m, ref BinaryReader br)
        {
            return DnsDomainName.ReadCompressedDomainName(full_buffer, ref m, ref br, new List<Int32>());
        }

        private static DnsDomainName ReadCompressedDomainName(byte[] full_buffer, ref MemoryStream m, ref BinaryReader br, List<Int32> followed_offsets)
        {
            byte first_byte = br.ReadByte();

            // A first byte with both top bits set is a two-byte compression pointer; anything else
            // starts a name written as labels.
            if ((first_byte & 0xc0) == 0xc0)
            {
                m.Position -= 1;

                // Drops the two pointer bits to leave a 14-bit offset from the message start; for
                // example, bytes C0 0C give 0xC00C ^ 0xC000 = 12.
                Int16 offset = (Int16)(IPAddress.NetworkToHostOrder(br.ReadInt16()) ^ 0xc000);

                if (full_buffer == null || offset < 0 || offset >= full_buffer.Length)
                {
                    throw new InvalidDataException("Compression pointer outside of the message.");
                }

                if (followed_offsets.Contains(offset))
                {
                    throw new InvalidDataException("Compression pointer loop in domain name.");
                }

                // The offset is recorded before recursing, so reaching it again in the same chain
                // fails the check above.
                followed_offsets.Add(offset);

                // The pointed name is parsed from a copy of the message tail that starts at the
                // offset.
                byte[] buffer = new byte[full_buffer.Length - offset];

                Array.Copy(full_buffer, offset, buffer, 0, buffer.Length);

                // The initializer runs after the constructor and replaces the byte count from
                // parsing the pointed name with 2, since only the pointer itself sits at this
                // position in the stream.
                return new DnsDomainName(buffer, full_buffer, followed_offsets) { RealReadedByteFromBuffer = 2 };                
            }
            else
            {
                // Only a first byte without the pointer bits gets here; the labels (up to the zero
                // byte or a pointer) are read from it and the stream moves past the bytes they used.
                m.Position -= 1;
                long start = m.Position;
                // Hands over every remaining byte; the new name reads only as far as it needs.
                DnsDomainName dn = new DnsDomainName(br.ReadBytes((int)(m.Length - start)), full_buffer, followed_offsets);
                // ReadBytes left the stream at its end, so the position is set back to just past
                // the name's own bytes.
                m.Position = start + dn.RealReadedByteFromBuffer;
                return dn;
            }             

        }

        private void DnsDomainNameHelper(byte[] buffer, byte[] full_buffer)
        {
            this.DnsDomainNameHelper(buffer, full_buffer, new List<Int32>());
        }

        private void DnsDomainNameHelper(byte[] buffer, byte[] full_buffer, List<Int32> followed_offsets)
        {
            if (this.m_labels == null)
            {
                this.m_labels = new List<DnsLabel>(3);                
            }

            MemoryStream m = new MemoryStream(buffer);

            BinaryReader br = new BinaryReader(m);

            Int32 readed_bytes = 0; // bytes que hemos leido del buffer

            bool end_of_buffer = false;

            // Scratch array handed to DnsLabel: the length byte at index 0, then the label bytes.
            byte[] lb = new byte[64];

            byte label_length = 1;

            while ((label_length != 0) && !end_of_buffer)
            {
                label_length = br.ReadByte();

                readed_bytes += 1;

                this.RealReadedByteFromBuffer += 1;

                if ((label_length & 0xc0) == 0xc0)
                {
                    m.Position -= 1;

                    // The pointer's byte is taken back out here because dnc counts the two pointer
                    // bytes instead.
                    this.RealReadedByteFromBuffer -= 1;

                    DnsDomainName dnc = DnsDomainName.ReadCompressedDomainName(full_buffer, ref m, ref br, followed_offsets);

                    // With no labels read yet the text is empty, so a name that is only a pointer
                    // becomes the pointed name.
                    DnsDomainName dc = new DnsDomainName(this.ToString() + dnc.ToString());

                    dc.RealReadedByteFromBuffer = this.RealReadedByteFromBuffer + dnc.RealReadedByteFromBuffer;

                    // Cleared first because ParseDomainString appends; without this the labels
                    // read so far would appear twice.
                    this.m_labels.Clear();

                    this.ParseDomainString(dc.ToString());

                    this.RealReadedByteFromBuffer = dc.RealReadedByteFromBuffer;

                    break;
                }
                
                lb[0] = label_length;

                if (label_length == 0)
                {
                    // Aqui falta el ultimo label
                    this.m_labels.Add(new DnsLabel(""));
                }
                else
                {                    
                    br.ReadBytes(label_length).CopyTo(lb, 1);
                    this.AppendLabel(new DnsLabel(lb));
                    // Zeroes the bytes just used so the scratch array starts clean for the next
                    // label.
                    Array.Clear(lb, 0, label_length + 1);

                    readed_bytes += label_length;

                    this.RealReadedByteFromBuffer += label_length;

                    // Stops when the label bytes reach the buffer's end, so a buffer that ends
                    // without a zero byte is not read past.
                    if (readed_bytes >= buffer.Length)
                    {
                        end_of_buffer = true;
                    }
                }                
            }

            br.Close();
            m.Close();
        }

        public int RealReadedByteFromBuffer
        {
            get
            {
                return this.m_real_readed_bytes_from_buffer;
            }
            set
            {
                this.m_real_readed_bytes_from_buffer = value;
            }
        }
        
        /// <summary>
        /// Adds at the end of the list; once the first label is the root, nothing more is added.
        /// </summary>
        private void AppendLabel(DnsLabel label)
        {
            if (this.m_labels == null)
            {
                this.m_labels = new List<DnsLabel>(4);
            }

            if ((this.m_labels.Count > 0) && (this.m_labels[0].ToString().CompareTo("") == 0)) 
            {
                return;
            }

            this.m_labels.Add(label);
        }

        private void AppendLabel(string label)
        {
            this.AppendLabel(new DnsLabel(label));
        }

        /// <summary>
        /// Sum of the labels' BufferLength. After a pointer was followed this is the expanded
        /// name's size, which can exceed RealReadedByteFromBuffer.
        /// </summary>
        public Int32 Length
        {
            get
            {
                Int32 length = 0;

                if (this.m_labels != null)
                {
                    foreach (DnsLabel l in this.m_labels)
                    {                        
                        length += l.BufferLength;
                    }

                    return length;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Writes every label in order with no compression pointers; the array is sized by the same
        /// BufferLength sum as Length.
        /// </summary>
        public byte[] GetByteArray()
        {
            int length = 0;
            foreach (DnsLabel label in this.m_labels)
            {
                length += label.BufferLength;
            }

            byte[] buffer = new byte[length];

            MemoryStream m = new MemoryStream(buffer);

            BinaryWriter bw = new BinaryWriter(m);

            foreach (DnsLabel label in this.m_labels)
            {
                bw.Write(label.GetByteArray());
            }

            bw.Close(); 
            m.Close();

            return buffer;
        }        

        public override string ToString()
        {
            StringBuilder sbDisplay = new StringBuilder();

            if (this.m_labels.Count > 1)
            {
                foreach (DnsLabel l in this.m_labels)
                {
                    if (l.ToString().Length > 0)
                        sbDisplay.AppendFormat("{0}.", l.ToString());
                }
            }
            else if (this.m_labels.Count == 1)
            {
                if (this.m_labels[0].ToString().CompareTo("") == 0)
                {
                    sbDisplay.AppendFormat("<ROOT>");
                }
                else
                {
                    sbDisplay.AppendFormat("{0}.", this.m_labels[0].ToString());
                }
            }            

            return sbDisplay.ToString();
        }

    }
}
