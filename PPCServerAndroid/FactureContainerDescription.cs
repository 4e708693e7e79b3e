/*
 * Links an order line to one chosen Description, by id only.
 */
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class FactureContainerDescription
    {
        [DataMember]
        public int DescriptionId { get; set; }
    }
}
