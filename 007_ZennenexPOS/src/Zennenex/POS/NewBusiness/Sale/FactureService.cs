using System;
using System.Linq.Expressions;
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.POS.Sales.Business.Shared;

namespace Zennenex.POS.NewBusiness.Sale
{
    public class FactureService : IFactureService
    {
        public Facture GetSingle(Expression<Func<Facture, bool>> predicate)
        {
            throw new NotImplementedException("issue 5: orders");
        }
    }
}
