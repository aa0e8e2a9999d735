/*
 * Activation outcomes, covering start, verification, license generation, invalid, expired or
 * grace-period licenses, a missing license file, server rejection and exceptions, with a delegate
 * that reports each state along with a message.
 */
using System;

namespace TeltaRex.Security
{
    public delegate void ActivationStateUpdatedDelegate(ActivationState state, string message);

    public enum ActivationState
    {
        Started,
        Verified,
        NewLicenseGenerated,
        LicenseInvalid,
        LicenseExpired,
        LicenseInGracePeriod,
        LicenseFileNotExisting,
        ActivationRejectedByServer,
        Exception
    }

}
