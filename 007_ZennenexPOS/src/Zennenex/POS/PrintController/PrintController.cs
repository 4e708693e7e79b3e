using System;
using Zennenex.POS.BusinessLogic.Console.Order;
using Zennenex.POS.PrintController.Strategies;

namespace Zennenex.POS.PrintController
{
    /// <summary>
    /// Prints an invoice, its kitchen order and kitchen notices.
    /// </summary>
    public class PrintController
    {
        private readonly PrintContext context;

        public PrintController(int factureId)
        {
            context = new PrintContext { FactureId = factureId };
        }

        public PrintContext GetContext()
        {
            return context;
        }

        public void SetIsDirectPrint(bool isDirectPrint)
        {
            context.IsDirectPrint = isDirectPrint;
        }

        public void PrintFacture(bool isPreview)
        {
            throw new NotImplementedException("issue 6: printing and broker");
        }

        public void PrintOrder(OrderEditStatus editStatus, bool isDirectPrint)
        {
            throw new NotImplementedException("issue 6: printing and broker");
        }

        public void NotifyKitchenOnChangedTable(bool isDirectPrint)
        {
            throw new NotImplementedException("issue 6: printing and broker");
        }

        /// <summary>
        /// The invoice as the strategy lays it out for a handheld, Base64-encoded.
        /// </summary>
        public string GetPrintStrategyPacketPcString64(PrintStrategy strategy)
        {
            throw new NotImplementedException("issue 6: printing and broker");
        }
    }
}
