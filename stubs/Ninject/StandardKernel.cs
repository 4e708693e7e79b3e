// Stands in for Ninject's StandardKernel: bindings of a service to its implementation and implicit
// self-binding of concrete classes; each request gets a new instance made by its parameterless constructor.
using System;
using System.Collections.Generic;

namespace Ninject
{
    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Type> bindings = new Dictionary<Type, Type>();

        public IBindingToSyntax<T> Bind<T>()
        {
            return new Binding<T>(bindings);
        }

        public object GetService(Type serviceType)
        {
            Type implementation;
            lock (bindings)
            {
                if (!bindings.TryGetValue(serviceType, out implementation))
                    implementation = serviceType;
            }
            if (!implementation.IsClass || implementation.IsAbstract)
                throw new ActivationException("No binding is registered for " + serviceType.FullName + ".");
            return Activator.CreateInstance(implementation);
        }

        private class Binding<T> : IBindingToSyntax<T>
        {
            private readonly Dictionary<Type, Type> bindings;

            public Binding(Dictionary<Type, Type> bindings)
            {
                this.bindings = bindings;
            }

            public void To<TImplementation>() where TImplementation : T
            {
                lock (bindings)
                    bindings[typeof(T)] = typeof(TImplementation);
            }
        }
    }
}
