/*
 * Serializable list of printer names. GetPrintersName replaces the list created here with a
 * freshly projected one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class PosPrinterCollection
    {
        [DataMember]
        public List<PosPrinter> Printers { get; set; }

        public PosPrinterCollection()
        {
            this.Printers = new List<PosPrinter>();
        }
    }
}
