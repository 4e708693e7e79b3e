using System;
using System.Linq.Expressions;
using Zennenex.POS.Model.Sales.EntityModels;

namespace Zennenex.POS.Sales.Business.Shared
{
    public interface IFactureService
    {
        /// <summary>
        /// The one invoice that matches, or null.
        /// </summary>
        Facture GetSingle(Expression<Func<Facture, bool>> predicate);
    }
}
