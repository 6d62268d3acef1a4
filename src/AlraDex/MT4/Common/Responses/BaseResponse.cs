/*
 * Result code and message text shared by the response types that derive from it.
 */
namespace AlraDex.MT4.Common.Responses
{
    public abstract class BaseResponse
    {
        public ResponseCode ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
    }
}
