/*
 * Exception that IPAddressPool.Retrieve throws when the pool has no address left or lacks the
 * requested one; the constructors pass straight through to Exception.
 */
using System;

namespace BRIVONOR.DHCPServer
{
    public class InsufficientResourcesException : Exception
    {
        public InsufficientResourcesException()
        {
        }

        public InsufficientResourcesException(String message)
            : base(message)
        {
        }

        public InsufficientResourcesException(String message,
            Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
