using System;
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.POS.NewBusiness.Security;
using Zennenex.POS.Sales.Business.Shared;

namespace Zennenex.POS.NewBusiness.Sale
{
    public class WaiterService : IWaiterService
    {
        public Waiter GetWaiterById(Session session, int id)
        {
            throw new NotImplementedException("issue 5: orders");
        }
    }
}
