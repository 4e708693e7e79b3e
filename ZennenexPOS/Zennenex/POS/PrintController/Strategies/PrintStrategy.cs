using System;
using System.Collections.Generic;
using System.Linq;
using FacturePrices;
using Zennenex.POS.Model.Sales.EntityModels;
using Invoice = Zennenex.POS.BusinessLogic.Console.Invoice.Invoice;

namespace Zennenex.POS.PrintController.Strategies
{
    /// <summary>
    /// A layout of an invoice for printing, from the stored invoice, its lines, descriptions and prices.
    /// </summary>
    public abstract class PrintStrategy
    {
        private Model.Sales.EntityModels.Facture facture;

        protected PrintContext Context { get; }

        protected PrintStrategy(PrintContext context)
        {
            Context = context;
        }

        /// <summary>
        /// The invoice laid out as lines of text.
        /// </summary>
        public abstract List<string> GetLines();

        protected Model.Sales.EntityModels.Facture Facture => facture ?? (facture = Invoice.LoadFacture(Context.FactureId) ?? throw new Exception("سفارش موجود نمی باشد"));

        protected FacturePrices.FacturePrices Prices => FacturePricesControler.GetFacturePrices(Context.FactureId);

        protected string TableName => PrintController.GetTableName(Facture.FactureOutputId);

        protected static double Quantity(FactureContainer line) => Math.Abs(line.Quantity ?? 0);

        protected static int LineTotal(FactureContainer line) => (int)Math.Round(Quantity(line) * ((line.UnitPrice ?? 0) + line.FactureContainerDescriptions.Sum(d => d.Description.Price ?? 0)));
    }
}
