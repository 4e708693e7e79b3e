using Ninject;

namespace Zennenex.Infrastructure.DependencyInjection
{
    /// <summary>
    /// Holds the one kernel of the process; the program's start binds the services on it.
    /// </summary>
    public class DIContainer
    {
        public static DIContainer Current { get; } = new DIContainer();

        public IKernel Kernel { get; } = new StandardKernel();

        private DIContainer()
        {
        }
    }
}
