namespace AlraDex.MT4.Common
{
    public enum ChartType
    {
        Time,
        Range,
        Renko,
        TickVolume,
    }

    public enum TransactionType
    {
        Trade,
    }

    /// <summary>
    /// MQL4's operation codes.
    /// </summary>
    public enum OrderType
    {
        OP_BUY = 0,
        OP_SELL = 1,
    }

    /// <summary>
    /// MQL4's error codes.
    /// </summary>
    public enum ResponseCode
    {
        NoError = 0,
        Requote = 138,
    }
}

namespace AlraDex.MT4.Common.Enums
{
}
