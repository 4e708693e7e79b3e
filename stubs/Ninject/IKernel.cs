// Stands in for Ninject's IKernel: the container that bindings are made on and services come from.
using System;

namespace Ninject
{
    public interface IKernel : IServiceProvider
    {
        IBindingToSyntax<T> Bind<T>();
    }
}
