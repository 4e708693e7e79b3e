using System;
using System.Collections.Generic;
using Zennenex.POS.Model.Sales.EntityModels;

namespace Zennenex.POS.BusinessLogic.Console.Saloon
{
    /// <summary>
    /// The saloon's tables: the token that guards saving a new order on a free table, and moving invoices.
    /// </summary>
    public static class Table
    {
        /// <summary>
        /// The table's current token; Guid.Empty when the table holds an order.
        /// </summary>
        public static Guid GetTableToken(int tableId)
        {
            throw new NotImplementedException("issue 5: orders");
        }

        /// <summary>
        /// Gives a free table a new token and returns it; Guid.Empty when the table holds an order.
        /// </summary>
        public static Guid ChangeTableToken(int tableId)
        {
            throw new NotImplementedException("issue 5: orders");
        }

        public static void ChangeTableOfFacture(List<Facture> factures, int tableId, bool publishTableStatus)
        {
            throw new NotImplementedException("issue 6: printing and broker");
        }
    }
}
