using System;

namespace dnsping.Messages
{
    /// <summary>
    /// Base of every RDATA kind; Length must equal the size of the array GetByteArray returns.
    /// </summary>
    public abstract class DnsRDataGeneric
    {
        public abstract byte[] GetByteArray();
        public abstract Int32 Length { get; }    
    }
}
