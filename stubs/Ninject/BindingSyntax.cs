// Stands in for Ninject's fluent binding syntax (Bind<T>().To<U>().InSingletonScope(), ToConstant).
namespace Ninject
{
    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingInSyntax<T> ToConstant(T value);
    }

    public interface IBindingInSyntax<T>
    {
        void InSingletonScope();
    }
}
