namespace RMS.Net
{
    /// <summary>
    /// Represent different result after sending new request to the server api.
    /// </summary>
    public enum RMSRequestResult : byte
    {
        /// <summary>
        /// Invalid request result.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// User does not have enough permission to perform the request.
        /// </summary>
        NotPermitted = 1,

        /// <summary>
        /// Invalid credential given with the request.
        /// </summary>
        InvalidCredential = 2,

        /// <summary>
        /// Request could not be handle because of its validation.
        /// </summary>
        InvalidRequest = 3,

        /// <summary>
        /// Request successfully handled by the sever.
        /// </summary>
        OK = 4,

        Success = OK,
        Succeed = OK,
        AccessDenied = InvalidCredential,
        InvalidSessionID = InvalidCredential,
        NotEnoughPermission = NotPermitted,
        WrongServicePermissionLevel = NotPermitted,
        InvalidServiceFormat = InvalidRequest
    }
}
