namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The ageing bucket or total that a debtor query fills.
    /// </summary>
    public enum totAgeing
    {
        AllPast,
        Current,
        Days120,
        Days30,
        Days60,
        Days7,
        Days90,
        LedgerDebtorTotal,
        Statement,
        ToDate,
        balance,
        current,
        days120,
        days30,
        days60,
        days7,
        days90,
    }
}
