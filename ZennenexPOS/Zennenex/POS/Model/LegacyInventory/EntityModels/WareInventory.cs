namespace Zennenex.POS.Model.LegacyInventory.EntityModels
{
    /// <summary>
    /// The stock of a ware in the legacy inventory. (The service imports this namespace.)
    /// </summary>
    public class WareInventory
    {
    }
}
