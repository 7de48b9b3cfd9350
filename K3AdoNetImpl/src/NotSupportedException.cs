/*
 * An exception with a fixed message; inside this namespace the name resolves here, not to
 * System.NotSupportedException.
 */
using System;

namespace K3AdoNetImpl
{
    public class NotSupportedException : Exception
    {
        public NotSupportedException()
            : base("Operation is not supported")
        {
        }
    }
}
