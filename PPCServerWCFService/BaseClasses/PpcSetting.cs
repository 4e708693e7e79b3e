/*
 * Carries a handheld user's permissions, a few shop-wide flags and the restaurant name as one WCF
 * data contract. Every property is a serialized member, so the handheld receives all twelve values
 * in one object.
 */
using System.Runtime.Serialization;

namespace PPCServerWCFService.BaseClasses
{
    /// <summary>
    /// What a handheld user may do and the settings the handheld needs, as GetSettings fills it.
    /// </summary>
    [DataContract]
    public class PpcSetting
    {
        /// <summary>
        /// DataMember names default to the property names, so renaming a property changes the
        /// contract the handhelds read.
        /// </summary>
        [DataMember]
        public bool UserCanPayoffFacture { get; set; }
        [DataMember]
        public bool UserCanReserve { get; set; }
        [DataMember]
        public bool UserCanPrintFacture { get; set; }
        [DataMember]
        public bool UserCanPrintKitchenFacture { get; set; }
        [DataMember]
        public bool UserCanPrintAndPayoffFacture { get; set; }
        [DataMember]
        public bool UserCanDecreaseFactureOnEdit { get; set; }
        [DataMember]
        public bool UserCanIncAndDecreaseFactureOnEdit { get; set; }
        [DataMember]
        public bool IsMultiPriceActive { get; set; }
        [DataMember]
        public bool CanSaleFinishedWare { get; set; }
        [DataMember]
        public bool IsWareInventoryActive { get; set; }
        [DataMember]
        public bool IsChangeTable { get; set; }
        [DataMember]
        public string RestaurantName { get; set; }
    }
}
