/*
 * Data contract for one selectable order description, with its id, name and integer price.
 */
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class Description
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Price { get; set; }

    }
}
