/*
 * Adds the Transaction produced by an order send to the BaseResponse it extends.
 */
using AlraDex.MT4.Common.Models;

namespace AlraDex.MT4.Common.Responses
{
    public class OrderSendResponse : BaseResponse
    {
        public Transaction Transaction { get; set; }
    }
}
