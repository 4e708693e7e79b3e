using System;
using Zennenex.LegacyInventory.Business.Shared;

namespace Zennenex.LegacyInventory.Business
{
    public class SaleFactureService : ISaleFactureService
    {
        public void AddInventoryTransactions(int factureId)
        {
            throw new NotImplementedException("issue 5: orders");
        }

        public void RemoveInventoryTransactions(int factureId)
        {
            throw new NotImplementedException("issue 5: orders");
        }
    }
}
