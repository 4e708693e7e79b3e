/*
 * Top-level menu payload: categories with their wares, plus the full description list. Both lists
 * start empty so GetMenu can append.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class Menu
    {
        [DataMember]
        public List<WareCategory> WareCategories { get; set; }
        [DataMember]
        public List<Description> Descriptions { get; set; }
        public Menu()
        {
            WareCategories = new List<WareCategory>();
            Descriptions = new List<Description>();
        }
    }
}
