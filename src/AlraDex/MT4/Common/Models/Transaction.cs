using System;
using AlraDex.MT4.Common.Responses;

namespace AlraDex.MT4.Common.Models
{
    /// <summary>
    /// A simulated trade or order. It counts as open until CloseTransaction stamps CloseDateTime.
    /// </summary>
    public class Transaction
    {
        private DateTime _accountDateTime;

        public int Id { get; set; }

        public double Profit
        {
            get
            {
                // Buys are valued at Bid and sells at Ask, the price each side would close at.
                var orderPointDifference = IsBuy ? Bid - OpenPrice : OpenPrice - Ask;
                // Converts a price gap to money. Buy open 1.1000, Bid 1.1010, 1 lot, Point 0.0001,
                // TickValue 10: 0.0010*1*10000*10 = 100. A Point of zero gives infinity.
                var money = orderPointDifference*LotSize*(1d/Symbol.Point)*Symbol.TickValue;
                return Math.Round(money, 3);
            }
        }

        public Transaction Parent { get; set; }
        public DateTime OpenDateTime { get; set; }

        public TransactionType TransactionType { get; set; }

        public OrderType OrderType { get; set; }

        public Symbol Symbol { get; set; }

        public double Amount { get; set; }

        public DateTime CloseDateTime { get; set; }

        public double OpenPrice { get; set; }

        public double Ask { get; set; }

        public double Bid { get; set; }

        public double ClosePrice { get; set; }

        public double LotSize { get; set; }

        public double StopLoss { get; set; }

        public double TakeProfit { get; set; }

        public double Commission { get; set; }

        public double Swap { get; set; }

        public string Comment { get; set; }

        public string ClosingComment { get; set; }

        public Transaction()
        {
        }

        public bool IsOpenOrder
        {
            // DateTime.MinValue is the default for an unset CloseDateTime, so this stays true
            // until CloseTransaction sets it.
            get { return CloseDateTime == DateTime.MinValue; }
        }

        public bool IsTrade
        {
            get { return TransactionType == TransactionType.Trade; }
        }

        public bool IsOpenTrade
        {
            get { return (IsOpenOrder && IsTrade); }
        }

        public bool IsBuy
        {
            get { return OrderType == OrderType.OP_BUY; }
        }

        public bool IsSell
        {
            get { return OrderType == OrderType.OP_SELL; }
        }

        public double Net
        {
            // Amount holds the profit captured at close, so Net reflects that value less costs.
            get { return Amount - Commission - Swap; }
        }

        /// <summary>
        /// Method OrderClose closes the order and returns the result of the operation.
        /// </summary>
        /// <param name="lots">Number of lots.</param>
        /// <param name="price">Preferred closing price.</param>
        /// <param name="slippage">Value of maximum price slippage in points.</param>
        /// <returns></returns>
        public OrderCloseResponse OrderClose(DateTime accountDateTime, double lots, double price, int slippage, string comment)
        {
            // CloseTransaction stamps CloseDateTime from this field, so it must be set first.
            _accountDateTime = accountDateTime;
            return CloseTransaction(comment, lots, price, slippage);
        }

        public void Tick(DateTime accountDateTime, double ask, double bid)
        {
            // Stored before the stop checks because a triggered close stamps this time.
            _accountDateTime = accountDateTime;
            // Prices are updated before the checks so stops and the close price use this tick.
            Bid = bid;
            Ask = ask;

            //check stops; a stop loss or take profit of zero is not set
            if ((IsBuy && Bid <= StopLoss) ||
                (IsSell && StopLoss != 0 && Ask >= StopLoss))
                CloseTransaction("Stop loss hit");

            // Mirrors the stop-loss check: buys test Bid, sells test Ask.
            if ((IsBuy && TakeProfit != 0 && Bid >= TakeProfit) ||
                IsSell && Ask <= TakeProfit)
                CloseTransaction("Take profit hit");
        }

        /// <summary>
        /// Closes at the current Bid for buys or Ask for sells. Amount is frozen from Profit at
        /// that moment, and the response reports NoError. A price of zero takes the market; a
        /// price further than slippage points from it is refused as a requote, and the
        /// transaction stays open. Lots of zero close it all; fewer lots than LotSize close only
        /// those, and the rest stays open as a new transaction, whose Parent is this one, given
        /// back in the response.
        /// </summary>
        public OrderCloseResponse CloseTransaction(string closingComment, double lots = 0, double price = 0, int slippage = 0)
        {
            if (price != 0 && Math.Abs(price - (IsBuy ? Bid : Ask)) > slippage * Symbol.Point)
                return new OrderCloseResponse { ResponseCode = ResponseCode.Requote, ResponseMessage = "Requote" };
            Transaction rest = null;
            if (lots != 0 && lots < LotSize)
            {
                rest = (Transaction)MemberwiseClone();
                rest.LotSize = LotSize - lots;
                rest.Parent = this;
                // Commission and swap are shared out by lots.
                rest.Commission = Commission * rest.LotSize / LotSize;
                rest.Swap = Swap * rest.LotSize / LotSize;
                Commission -= rest.Commission;
                Swap -= rest.Swap;
                LotSize = lots;
            }

            //close
            ClosePrice = IsBuy ? Bid : Ask;
            CloseDateTime = _accountDateTime;
            ClosingComment = closingComment;

            //find the profit amount
            Amount = Profit;
            var response = new OrderCloseResponse
            {
                ResponseCode = ResponseCode.NoError,
                ResponseMessage = "OK",
                Transaction = rest
            };
            return response;
        }
    }
}
