/*
 * Holds one DNS message: a header, one question and three record lists. Parsing lets the header
 * read the start of the buffer. Each later part then gets a copy of the remaining bytes, and the
 * parser steps forward by that part's Length, so each Length must match the bytes the part took.
 * Records also get the whole message so their names can resolve pointers. For sending, Header and
 * Question are set and records appended through the Add setters; GetByteArray writes the parts in
 * wire order and Length sums them.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Text;


namespace dnsping.Messages
{
    public class DnsMessages
    {
        private DnsHeader m_header;

        private DnsQuestion m_question;

        /// <summary>
        /// These lists stay null until a record is added or the parsed header reports at least one;
        /// every reader here checks for null.
        /// </summary>
        private List<DnsResouceRecord> m_answer;

        private List<DnsResouceRecord> m_authority;

        private List<DnsResouceRecord> m_additional;

        public DnsMessages()
	    {

	    }
        public DnsMessages(byte[] buffer)
        {
            MemoryStream m = new MemoryStream(buffer);
            
            BinaryReader br = new BinaryReader(m);

            this.m_header = new DnsHeader(buffer);

            // The header parses itself from buffer[0]; this only moves past it.
            m.Position += this.m_header.Length;

            // Lists are created only for positive counts, so Answers is null when a reply has no
            // answers.
            if (this.m_header.AnswerCount > 0)
            {
                this.m_answer = new List<DnsResouceRecord>(2);
            }

            if (this.m_header.AuthorityCount > 0)
            {
                this.m_authority = new List<DnsResouceRecord>(2);
            }

            if (this.m_header.AdditionalCount > 0)
            {
                this.m_additional = new List<DnsResouceRecord>(2);
            }

            // The question gets the bytes from its first name byte on. DnsQuestion parses the name
            // without the whole message, so a compressed question name throws.
            byte[] question_buffer = new byte[buffer.Length - m.Position];

            Array.Copy(buffer, m.Position, question_buffer, 0, question_buffer.Length);

            this.m_question = new DnsQuestion(question_buffer);

            // A question's Length is its name's label lengths plus 4 for type and class.
            m.Position += this.m_question.Length;

            // The header counts alone decide how many records are read in each section, and each
            // record starts where the previous one's Length ended.
            for (int i = 0; i < this.m_header.AnswerCount; i++)
            {
                byte[] rr = new byte[buffer.Length - m.Position];

                Array.Copy(buffer, m.Position, rr, 0, rr.Length);

                // The whole buffer goes along so names inside the record can follow pointers.
                DnsResouceRecord d = new DnsResouceRecord(rr, buffer);

                this.m_answer.Add(d);

                m.Position += d.Length;
            }

            for (int i = 0; i < this.m_header.AuthorityCount; i++)
            {
                byte[] rr = new byte[buffer.Length - m.Position];

                Array.Copy(buffer, m.Position, rr, 0, rr.Length);

                DnsResouceRecord d = new DnsResouceRecord(rr, buffer);

                this.m_authority.Add(d);

                m.Position += d.Length;
            }

            for (int i = 0; i < this.m_header.AdditionalCount; i++)
            {
                byte[] rr = new byte[buffer.Length - m.Position];

                Array.Copy(buffer, m.Position, rr, 0, rr.Length);

                DnsResouceRecord d = new DnsResouceRecord(rr, buffer);

                this.m_additional.Add(d);

                m.Position += d.Length;
            }

            br.Close();
            m.Close();
        }
        
        /// <summary>
        /// Program passes this as the byte count to Send alongside GetByteArray, so it counts the
        /// same parts: only the non-null ones.
        /// </summary>
        public Int32 Length
        {
            get
            {
                Int32 length = 0;

                if (this.m_header != null)
                {
                    length += this.m_header.Length;
                }

                if (this.m_question != null)
                {
                    length += this.m_question.Length;
                }
                    
                if (this.m_answer != null)
                {
                    length += CalcularLongitud(this.m_answer);
                }

                if (this.m_authority != null)
                {
                    length += CalcularLongitud(this.m_authority);
                }

                if (this.m_additional != null)
                {
                    length += CalcularLongitud(this.m_additional);
                }

                return length;
            }
        }

        /// <summary>
        /// Adds up the Length of each record in one section.
        /// </summary>
        private Int32 CalcularLongitud(List<DnsResouceRecord> rr)
        {
            Int32 length = 0;

            foreach (DnsResouceRecord d in rr)
            {
                length += d.Length;
            }

            return length;
        }
        /// <summary>
        /// Serializes every present part first to learn the total size, allocates one exact array,
        /// then writes header, question, answers, authority and additional in that order. Null
        /// parts add nothing.
        /// </summary>
        public byte[] GetByteArray()
        {
            Int32 buffer_length = 0;
            
            byte[] buffer_header = null;
            byte[] buffer_question = null;
            List<byte[]> buffer_answer = new List<byte[]>();
            List<byte[]> buffer_authority = new List<byte[]>();
            List<byte[]> buffer_additional = new List<byte[]>();

            if (this.m_header != null)
            {                
                buffer_header = this.m_header.GetByteArray();
                buffer_length += buffer_header.Length;
            }

            if (this.m_question != null)
            {
                buffer_question = this.m_question.GetByteArray();
                buffer_length += buffer_question.Length;
            }

            if (this.m_answer != null)
            {
                foreach (DnsResouceRecord x in this.m_answer)
                {
                    byte[] buf = x.GetByteArray();

                    buffer_length += buf.Length;

                    buffer_answer.Add(buf);
                }
            }

            if (this.m_authority != null)
            {
                foreach (DnsResouceRecord x in this.m_authority)
                {
                    byte[] buf = x.GetByteArray();

                    buffer_length += buf.Length;

                    buffer_authority.Add(buf);
                }
            }

            if (this.m_additional != null)
            {
                foreach (DnsResouceRecord x in this.m_additional)
                {
                    byte[] buf = x.GetByteArray();

                    buffer_length += buf.Length;

                    buffer_additional.Add(buf);
                }
            }

            byte[] buffer = new byte[buffer_length];

            MemoryStream m = new MemoryStream(buffer);

            BinaryWriter bw = new BinaryWriter(m);

            if (this.m_header != null)
            {
                bw.Write(buffer_header);
            }

            if (this.m_question != null)
            {
                bw.Write(buffer_question);
            }

            if (this.m_answer != null)
            {
                foreach (byte[] x in buffer_answer)
                {
                    bw.Write(x);
                }
            }

            if (this.m_authority != null)
            {
                foreach (byte[] x in buffer_authority)
                {
                    bw.Write(x);
                }
            }

            if (this.m_additional != null)
            {
                foreach (byte[] x in buffer_additional)
                {
                    bw.Write(x);
                }
            }

            bw.Close();
            m.Close();

            return buffer;
        }
                
        public DnsHeader Header
        {
            get
            {
                return this.m_header;
            }
            set
            {
                this.m_header = value;
            }
        }

        public DnsQuestion Question
        {
            get
            {
                return this.m_question;
            }
            set
            {
                this.m_question = value;
            }
        }
        
        /// <summary>
        /// Write-only: each assignment appends one record, creating the list on first use; the
        /// header's counts are left as they are.
        /// </summary>
        public DnsResouceRecord AnswerAdd
        {
            set
            {
                if (this.m_answer == null)
                {
                    this.m_answer = new List<DnsResouceRecord>(1);
                }

                this.m_answer.Add(value);
            }
        }

        /// <summary>
        /// Returns the live list, or null when no answer was ever added or parsed.
        /// </summary>
        public List<DnsResouceRecord> Answers
        {
            get
            {
                return this.m_answer;
            }
        }

        public DnsResouceRecord AuthorityAdd
        {
            set
            {
                if (this.m_authority == null)
                {
                    this.m_authority = new List<DnsResouceRecord>(1);
                }

                this.m_authority.Add(value);
            }
        }
        
        public DnsResouceRecord AdditionalAdd
        {
            set
            {
                if (this.m_additional == null)
                {
                    this.m_additional = new List<DnsResouceRecord>(1);
                }

                this.m_additional.Add(value);
            }
        }

        /// <summary>
        /// Header and question must be set, as both are printed unconditionally; empty sections
        /// print only their title.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sbDisplay = new StringBuilder();

            sbDisplay.AppendFormat("HEADER\n{0}\n", this.m_header.ToString());
            sbDisplay.AppendFormat("\nQUESTION\n{0}\n", this.m_question.ToString());

            sbDisplay.AppendFormat("\nANSWERS\n");
            if (this.m_answer != null)
            {
                foreach (DnsResouceRecord d in this.m_answer)
                {
                    sbDisplay.AppendFormat("{0}\n",d.ToString());
                }
            }

            sbDisplay.AppendFormat("\nAUTHORITIES\n");
            if (this.m_authority != null)
            {
                foreach (DnsResouceRecord d in this.m_authority)
                {
                    sbDisplay.AppendFormat("{0}\n", d.ToString());
                }
            }

            sbDisplay.AppendFormat("\nADDITIONALS\n");
            if (this.m_additional != null)
            {
                foreach (DnsResouceRecord d in this.m_additional)
                {
                    sbDisplay.AppendFormat("{0}\n", d.ToString());
                }
            }

            return sbDisplay.ToString();
        }

    }
}
