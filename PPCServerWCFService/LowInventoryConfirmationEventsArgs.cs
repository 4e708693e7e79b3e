using System;
using Zennenex.POS.Model.Sales.EntityModels;

namespace PPCServerWCFService
{
    /// <summary>
    /// Asks the handler whether to save an invoice although some of its wares run low; the handler
    /// sets UserConfirmed.
    /// </summary>
    public class LowInventoryConfirmationEventsArgs : EventArgs
    {
        public Facture Facture { get; }
        public string Message { get; }
        public bool UserConfirmed { get; set; }

        public LowInventoryConfirmationEventsArgs(Facture facture, string message)
        {
            Facture = facture;
            Message = message;
        }
    }
}
