using System;

using System.Net.Sockets;

namespace dnsping.Messages
{
    /// <summary>
    /// Class codes of resource records.
    /// </summary>
    public enum RRClass
    {
        IN = 0x01,                    /* the Internet                     */
        CS = 0x02,                    /* the CSNET class (Obsolete)       */
        CH = 0x03,                    /* the CAOS class                   */
        HS = 0x04,                    /* Hesoid [Dyer 87]                 */
    }

    /// <summary>
    /// Type codes of resource records.
    /// </summary>
    public enum RRTypes
    {
        A = 0x01,                     /* host address                     */
        NS = 0x02,                    /* authoritative name server        */
        MD = 0x03,                    /* a mail destination (Obsolete - use MX) */
        MF = 0x04,                    /* a mail forwarder (Obsolete - use MX) */
        CNAME = 0x05,                 /* the canonical name for an alias  */
        SOA = 0x06,                   /* marks the start of a zone of authority */
        MB = 0x07,                    /* a mailbox domain name (EXPERIMENTAL) */
        MG = 0x08,                    /* a mail group member (EXPERIMENTAL) */
        MR = 0x09,                    /* a mail rename domain name (EXPERIMENTAL) */
        NULL = 0x0a,                  /* a null RR (EXPERIMENTAL)         */
        WKS = 0x0b,                   /* a well known service description */
        PTR = 0x0c,                   /* a domain name pointer            */
        HINFO = 0x0d,                 /* host information                 */
        MINFO = 0x0e,                 /* mailbox or mail list information */
        MX = 0x0f,                     /* mail exchange                    */
        TXT = 0x10                     /* textstrings                      */

    }

    /// <summary>
    /// Types allowed in a question: the record types plus the codes that are only used in queries.
    /// </summary>
    public enum RRQTypes
    {
        A = 0x01, /* host address                                        */
        NS = 0x02, /* authoritative name server                          */
        MD = 0x03, /* a mail destination (Obsolete - use MX)             */
        MF = 0x04, /* a mail forwarder (Obsolete - use MX)               */
        CNAME = 0x05, /* the canonical name for an alias                 */
        SOA = 0x06, /* marks the start of a zone of authority            */
        MB = 0x07, /* a mailbox domain name (EXPERIMENTAL)               */
        MG = 0x08, /* a mail group member (EXPERIMENTAL)                 */
        MR = 0x09, /* a mail rename domain name (EXPERIMENTAL)           */
        NULL = 0x0A, /* a null RR (EXPERIMENTAL)                         */
        WKS = 0x0B, /* a well known service description                */
        PTR = 0x0C, /* a domain name pointer                            */
        HINFO = 0x0D, /* host information                               */
        MINFO = 0x0E, /* mailbox or mail list information               */
        MX = 0x0F, /* mail exchange                                     */
        TXT = 0x10, /* textstrings                                      */
        /// <summary>
        /// Codes from 0xFC to 0xFF are used only in questions, never as the type of a stored
        /// record.
        /// </summary>
        AXFR = 0xFC, /* A request for a transfer of an entire zone      */
        MAILB = 0xFD, /* A request for mailbox-related records (MB, MG or MR)  */
        MAILA = 0xFE, /* A request for mail agent RRs (Obsolete - see MX)     */
        ANY = 0xFF /* A request for all records                        */
    }

    /// <summary>
    /// Question classes; ANY is only valid in a query.
    /// </summary>
    public enum RRQClass
    {
        IN = 0x01,                    /* the Internet                     */
        CS = 0x02,                    /* the CSNET class (Obsolete)       */
        CH = 0x03,                    /* the CAOS class                   */
        HS = 0x04,                    /* Hesoid [Dyer 87]                 */
        /// <summary>
        /// Matches any class in a question.
        /// </summary>
        ANY = 0xFF                    /* Any class                        */
    }
}
