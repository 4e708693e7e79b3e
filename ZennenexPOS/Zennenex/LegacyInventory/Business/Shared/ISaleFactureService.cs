namespace Zennenex.LegacyInventory.Business.Shared
{
    /// <summary>
    /// The stock movements of a sale invoice in the legacy inventory.
    /// </summary>
    public interface ISaleFactureService
    {
        void AddInventoryTransactions(int factureId);
        void RemoveInventoryTransactions(int factureId);
    }
}
