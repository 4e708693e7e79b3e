/*
 * Data contract for one order line: a ware, quantity, unit price, free text and the ids of the
 * descriptions chosen for it. The constructor creates the description list so mapping code can add
 * to it at once.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class FactureContainer
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int RowNumber { get; set; }
        [DataMember]
        public int WareId { get; set; }
        /// <summary>
        /// Kept as a double. When read from the sales entity model, the stored sign is flipped, so
        /// -2 arrives as 2.
        /// </summary>
        [DataMember]
        public double Quantity { get; set; }
        [DataMember]
        public int Price { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string WareName { get; set; }
        [DataMember]
        public List<FactureContainerDescription> Descriptions { get; set; }

        public FactureContainer()
        {
            this.Descriptions = new List<FactureContainerDescription>();
        }
    }
}
