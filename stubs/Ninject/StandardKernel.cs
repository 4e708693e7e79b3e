// Stands in for Ninject's StandardKernel: a small container with bindings, singleton scope,
// constants, implicit self-binding of concrete classes and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ninject
{
    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();
        private readonly object sync = new object();

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding<T>(typeof(T));
            lock (sync)
            {
                bindings[typeof(T)] = binding;
            }
            return binding;
        }

        public object GetService(Type serviceType)
        {
            lock (sync)
            {
                return Resolve(serviceType, new HashSet<Type>());
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                foreach (var disposable in bindings.Values.Select(b => b.Instance).OfType<IDisposable>())
                    disposable.Dispose();
                bindings.Clear();
            }
        }

        private object Resolve(Type serviceType, HashSet<Type> resolving)
        {
            if (serviceType == typeof(IKernel) || serviceType == typeof(StandardKernel))
                return this;
            bindings.TryGetValue(serviceType, out Binding binding);
            if (binding != null && binding.Instance != null)
                return binding.Instance;
            Type implementation = binding?.Implementation ?? serviceType;
            if (!IsSelfBindable(implementation))
                throw new ActivationException("No binding is registered for " + serviceType.FullName + ".");
            if (!resolving.Add(implementation))
                throw new ActivationException("Cyclical dependency while activating " + implementation.FullName + ".");
            object instance = Activate(implementation, resolving);
            resolving.Remove(implementation);
            if (binding != null && binding.IsSingleton)
                binding.Instance = instance;
            return instance;
        }

        private object Activate(Type implementation, HashSet<Type> resolving)
        {
            var constructor = implementation.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            if (constructor == null)
                throw new ActivationException("No usable constructor on " + implementation.FullName + ".");
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, resolving)).ToArray();
            return constructor.Invoke(arguments);
        }

        private bool CanResolve(Type type)
        {
            return bindings.ContainsKey(type) || type == typeof(IKernel) || IsSelfBindable(type);
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && type != typeof(string) && type.GetConstructors().Length > 0;
        }

        private class Binding
        {
            public Type Implementation;
            public object Instance;
            public bool IsSingleton;
        }

        private class Binding<T> : Binding, IBindingToSyntax<T>, IBindingInSyntax<T>
        {
            public Binding(Type service)
            {
                Implementation = service;
            }

            public IBindingInSyntax<T> To<TImplementation>() where TImplementation : T
            {
                Implementation = typeof(TImplementation);
                return this;
            }

            public IBindingInSyntax<T> ToConstant(T value)
            {
                Instance = value;
                IsSingleton = true;
                return this;
            }

            public void InSingletonScope()
            {
                IsSingleton = true;
            }
        }
    }
}
