/*
 * Defines the contract for finding a waiter by the waiter's id.
 */
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.POS.NewBusiness.Security;

namespace Zennenex.POS.Sales.Business.Shared
{
    public interface IWaiterService
    {
        Waiter GetWaiterById(Session session, int id);
    }
}
