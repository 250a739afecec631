namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The ledger that a transaction stands in (LedgerTypeID of the ledger rows: 1 the in-house
    /// guest ledger, 2 the debtors' city ledger, whose rows move over from the in-house ledger).
    /// </summary>
    public enum LedgerType
    {
        InHouse = 1,
        InHouseGuestLedger = 1,
        CitySLedger = 2,
        DebtorsLedger = 2,
        Deposits = 3,
        DepositLedger = 3,
    }
}
