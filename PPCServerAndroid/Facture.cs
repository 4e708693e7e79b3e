/*
 * Data contract for an order exchanged with the Android client, used both when reading orders from
 * the server and when saving them. It holds the header values and the item list. The constructor
 * starts the list empty so mapping code can add lines without a null check.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class Facture
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public int TableId { get; set; }
        [DataMember]
        public int UserId { get; set; }
        [DataMember]
        public int DampingPercent { get; set; }
        [DataMember]
        public int DampingPrice { get; set; }
        [DataMember]
        public List<FactureContainer> FactureContainers { get; set; }
        [DataMember]
        public int TotalPrice { get; set; }
        [DataMember]
        public int TotalPrint { get; set; }
        /// <summary>
        /// SaveFacture reads this only for source type 7 orders, where it is trimmed and used to
        /// find or create a member.
        /// </summary>
        [DataMember]
        public string Mobile { get; set; }
        [DataMember]
        public string MemberName { get; set; }
        /// <summary>
        /// Null means no source type. SaveFacture treats 7 specially, and the dataset conversion
        /// stores null as 0.
        /// </summary>
        [DataMember]
        public int? FactureSourceType { get; set; }
        [DataMember]
        public DateTime CreateDate { get; set; }

        public Facture()
        {
            this.FactureContainers = new List<FactureContainer>();
        }

    }
}
