/*
 * Finds one invoice through Invoice.GetFactures, which loads a collection, and then filters that
 * collection in memory with the compiled predicate.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Zennenex.POS.BusinessLogic.Console.Invoice;
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.POS.Sales.Business.Shared;

namespace Zennenex.POS.NewBusiness.Sale
{
    public class FactureService : IFactureService
    {
        /// <summary>
        /// Reads only the invoice named when the predicate is f.Id == value, all invoices otherwise.
        /// </summary>
        public Facture GetSingle(Expression<Func<Facture, bool>> predicate)
        {
            int? id = null;
            // Only the shape f => f.Id == value is recognised, with Id on the left and taken from
            // the lambda's own parameter; reversed operands, && chains or other members leave id
            // null.
            if (predicate.Body is BinaryExpression equal && equal.NodeType == ExpressionType.Equal
                && equal.Left is MemberExpression member && member.Member.Name == nameof(Facture.Id) && member.Expression == predicate.Parameters[0])
            {
                // The right side is compiled and run on its own, so a captured variable or a
                // constant such as 42 yields 42 here.
                id = (int)Expression.Lambda(equal.Right).Compile().DynamicInvoke();
            }
            // SingleOrDefault still applies the whole predicate, so the result is correct whether
            // or not the id filter was used, and it throws when more than one loaded invoice
            // matches.
            return Invoice.GetFactures(null, null, null, null, null, null, null, null, null, null, 0, int.MaxValue, null, null, id, null, null, false, null, null)
                .SingleOrDefault(predicate.Compile());
        }
    }
}
