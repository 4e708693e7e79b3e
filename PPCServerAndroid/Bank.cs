/*
 * Data contract carrying one bank POS entry's id and name to the Android client.
 */
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class Bank
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }

        public Bank()
        {
        }
    }
}
