namespace Shark.Net
{
    /// <summary>
    /// Outcome of a request; sent as one byte. 11 is never a result: Fox reads a leading 11 as the
    /// acknowledgement of a request.
    /// </summary>
    public enum RequestResult : byte
    {
        Unknown = 0,
        OK = 1,
        NotConnected = 2,
        NotAllowed = 3,
        Aborted = 4,
        UnrecognizedService = 5,
        NotProceed = 6,
        MalformedRequestData = 7,
        MalformedResponseData = 8,
        RequestIsNotTransportable = 9,
        ResponseIsNotTransportable = 10,
        ProcessingError = 12,
        RequestFailed = 13,
        RequestRejected = 14,
        WrongPasswword = 15,

        Succeed = OK,
        Success = OK,
        LostConnection = NotConnected
    }
}
