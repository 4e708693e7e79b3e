// Stands in for Ninject's fluent binding syntax (Bind<T>().To<U>()).
namespace Ninject
{
    public interface IBindingToSyntax<T>
    {
        void To<TImplementation>() where TImplementation : T;
    }
}
