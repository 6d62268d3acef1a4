/*
 * Order close response that adds the resulting transaction to the shared result fields.
 */
using AlraDex.MT4.Common.Models;

namespace AlraDex.MT4.Common.Responses 
{
    public class OrderCloseResponse : BaseResponse
    {
        public Transaction Transaction { get; set; }
    }
}
