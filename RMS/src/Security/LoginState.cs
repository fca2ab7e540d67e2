namespace RMS.Security
{
    /// <summary>
    /// Values are plain numbers, not flags; User is 3 and not Staff | Shop.
    /// </summary>
    public enum CredentialType
    {
        Unknown     = 0,    //0000
        Staff       = 1,    //0001
        Shop        = 2,    //0010
        User        = 3,    //0011
        Device      = 4,    //0100
        Emergency   = 5,    //0101

        Host        = Shop,
        PaymentID   = Emergency
    }

    /// <summary>
    /// Everything except Succeed means the login did not finish; RequestFailed is set on the client
    /// side, not by the server.
    /// </summary>
    public enum LoginResult
    {
        /// <summary>
        /// unknown result, should never appear
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// successfully login
        /// </summary>
        Succeed,

        /// <summary>
        /// username is wrong
        /// </summary>
        UsernameError,

        /// <summary>
        /// password is wrong
        /// </summary>
        PasswordError,

        /// <summary>
        /// tried to login to a shop user is not allowed to login into
        /// </summary>
        AllocationError,
        
        /// <summary>
        /// tried to login to a credential but with wrong type
        /// (e.g. a staff account with user password)
        /// </summary>
        InvalidCredentialType,

        /// <summary>
        /// process logged invalid credential (e.g. device is disabled)
        /// </summary>
        InvalidCredential,

        /// <summary>
        /// client could not connect to server and finish the login process
        /// </summary>
        RequestFailed,

        Success = Succeed,
        Succeeded = Succeed,
        Successful = Succeed,
        InternalError = RequestFailed,
        NotAvailable = RequestFailed,
        RejectedNotAvailable = RequestFailed,
        RejectedAccessDenied = PasswordError,
        Failed_UNMATCHED_PIN = PasswordError,
        RejectedLoginBlocked = InvalidCredential,
        UnknownDevice = InvalidCredential
    }
}
