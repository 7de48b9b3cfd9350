/*
 * An exception with a fixed message; inside this namespace it takes precedence over
 * System.NotImplementedException.
 */
using System;

namespace K3AdoNetImpl
{
    public class NotImplementedException : Exception
    {
        public NotImplementedException()
            : base("Operation is not implemented")
        {
        }
    }
}
