/*
 * Data contract wrapping one printer name returned by GetPrintersName.
 */
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class PosPrinter
    {
        [DataMember]
        public string Name { get; set; }
    }
}
