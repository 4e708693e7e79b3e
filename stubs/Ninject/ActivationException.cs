// Stands in for Ninject's ActivationException, thrown when a service cannot be resolved.
using System;

namespace Ninject
{
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }
}
