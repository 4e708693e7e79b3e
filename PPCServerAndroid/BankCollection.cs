/*
 * Serializable wrapper for the bank list; the constructor starts it empty so GetBanks can append
 * to it directly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class BankCollection
    {
        [DataMember]
        public List<Bank> Banks { get; set; }

        public BankCollection()
        {
            this.Banks = new List<Bank>();
        }



    }

}
