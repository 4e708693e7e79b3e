/*
 * Maps each service interface to its implementation on the given Ninject kernel, so
 * Controller.GetService can resolve them. Register has to run before the first resolution.
 */
using Ninject;
using Zennenex.LegacyInventory.Business;
using Zennenex.LegacyInventory.Business.Shared;
using Zennenex.POS.NewBusiness.Sale;
using Zennenex.POS.Sales.Business.Shared;
using Zennenex.POS.Members.Business;
using Zennenex.POS.Members.Business.Shared;
using Zennenex.POS.NewBusiness.PermissionBusiness;

namespace Zennenex.Infrastructure.BusinessLogic
{
    /// <summary>
    /// Binds the services; the program's start calls it on
    /// DIContainer.Current.Kernel.
    /// </summary>
    public static class ServiceBindings
    {
        public static void Register(IKernel kernel)
        {
            // No scope is given, so Ninject's default transient scope creates a new instance on
            // every resolution.
            kernel.Bind<IPermissionService>().To<PermissionService>();
            kernel.Bind<IMemberService>().To<MemberService>();
            kernel.Bind<IInvoiceService>().To<InvoiceService>();
            kernel.Bind<IWaiterService>().To<WaiterService>();
            kernel.Bind<IFactureService>().To<FactureService>();
            kernel.Bind<ISaleFactureService>().To<SaleFactureService>();
        }
    }
}
