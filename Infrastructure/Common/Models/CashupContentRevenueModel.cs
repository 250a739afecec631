/*
 * Groups a cash-up block's heading lines, a result string and its lists of items by section. It is
 * a plain container, and its lists stay null until a caller assigns them.
 */
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// One block of a cash-up report: its heading, its lines and the totals of its sections.
    /// </summary>
    public class CashupContentRevenueModel
    {
        public List<string> Header { get; set; }
        public string Result { get; set; }
        public List<TransCashupItem> TransCashUps { get; set; }
        public List<TransCashupItem> Floats { get; set; }
        public List<TransCashupItem> FloatAmount { get; set; }
        public List<TransCashupItem> Closedto { get; set; }
        public List<TransCashupItem> Closedfrom { get; set; }
        public List<TransCashupItem> DepositPayments { get; set; }
        public List<TransCashupItem> RestToRevPostAccActivity { get; set; }
        public List<TransCashupItem> Payments { get; set; }
        /// <summary>
        /// PaymentTypePiggyBanks, itemsSold and RevCenterActVs hold their own types, not
        /// TransCashupItem like the section lists above.
        /// </summary>
        public List<PaymentTypePiggyBank> PaymentTypePiggyBanks { get; set; }
        public List<CashupItemSold> itemsSold { get; set; }
        public List<RevCenterActV> RevCenterActVs { get; set; }
    }
}
