using System;

namespace SelvaVel
{
    /// <summary>
    /// A cancellation by the user. RC_CANCELED is the return code a worker reports for it, the
    /// value the result enums use for "cancelled".
    /// </summary>
    public class MCCancelException : OperationCanceledException
    {
        public const int RC_CANCELED = -3;
    }
}
