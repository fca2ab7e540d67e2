/*
 * Byte-sized tag for request or response data; Request and Response are aliases of RequestData and
 * ResponseData.
 */
namespace Shark.Components
{
    public enum ServiceDataTypes : byte
    {
        Unknown,
        RequestData,
        ResponseData,
        Request = RequestData,
        Response = ResponseData
    }
}
