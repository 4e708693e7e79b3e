/*
 * Menu category with its wares. Image stays null unless the category row has an image id other
 * than -1, and the wares list starts empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class WareCategory
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public PPCServerAndroid.BaseClasses.Image Image { get; set; }
        [DataMember]
        public List<Ware> Wares { get; set; }

        public WareCategory()
        {
            Wares = new List<Ware>();
        }
    }
}
