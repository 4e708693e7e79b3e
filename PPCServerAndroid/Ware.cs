/*
 * One menu item with two prices, text details, the ids of the descriptions it allows and its image
 * links. The constructor creates both lists empty so GetMenu can add to them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class Ware
    {
        public Ware()
        {
            SelectableDescriptionIds = new List<int>();
            WareImages = new List<WareImages>();
        }

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Price { get; set; }
        [DataMember]
        public int Price2 { get; set; }
        [DataMember]
        public string Ingredients { get; set; }
        [DataMember]
        public string NutritionFacts { get; set; }
        /// <summary>
        /// Each id is a DESCRIPTION_ID, the same key used by the entries in Menu.Descriptions.
        /// </summary>
        [DataMember]
        public List<int> SelectableDescriptionIds { get; set; }
        [DataMember]
        public List<WareImages> WareImages { get; set; }
    }
}
