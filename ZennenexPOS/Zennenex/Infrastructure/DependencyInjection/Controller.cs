/*
 * Resolves T from the process-wide Ninject kernel and casts the result to T.
 */
namespace Zennenex.Infrastructure.DependencyInjection
{
    public static class Controller
    {
        public static T GetService<T>()
        {
            return (T)DIContainer.Current.Kernel.GetService(typeof(T));
        }
    }
}
