/*
 * A credential with no data. Its constructor is private, so the handlers share the single
 * Singleton instance.
 */
using RMS.Security;
using Shark.Net;

namespace RMS.Net
{
    public class RMSPublicAccess : ICredential
    {
        RMSPublicAccess() : base() { }

        internal static RMSPublicAccess Singleton { get; private set; } = new RMSPublicAccess();
    }
}
