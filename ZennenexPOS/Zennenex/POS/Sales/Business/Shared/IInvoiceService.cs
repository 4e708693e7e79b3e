using Zennenex.POS.Entity;
using Zennenex.POS.NewBusiness.Security;

namespace Zennenex.POS.Sales.Business.Shared
{
    public interface IInvoiceService
    {
        /// <summary>
        /// The invoice with this id, or null; include names related rows to load as well.
        /// </summary>
        FACTURE GetInvoiceById(Session session, int id, string[] include);
    }
}
