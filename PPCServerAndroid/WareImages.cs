/*
 * Links a ware to an image id, with an optional display order. The image content is not included
 * here; GetWareImageById returns it for an id.
 */
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class WareImages
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int WareId { get; set; }
        [DataMember]
        public int ImageId { get; set; }
        [DataMember]
        public int? ImageDisplayOrder { get; set; }

        public WareImages()
        {
        }
    }
}
