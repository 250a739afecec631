/*
 * Private value structs nested in ConfTransactionLayout, grouping three account-related IDs, and a
 * levy ID with its amount.
 */
namespace BelraBex
{
    public partial class ConfTransactionLayout : SdhTransactionLayout
    {
        private struct accInfo
        {
            public int ResID;
            public int ContactID;
            public int AccountID;
        }
        private struct levInfo
        {
            public int LevyID;
            /// <summary>
            /// Decimal holds amounts in base ten, avoiding binary floating-point rounding.
            /// </summary>
            public decimal Amount;
        }
    }
}
