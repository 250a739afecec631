/*
 * Lists reservations of one status, or no-show reservations, as debtor rows, or counts them when
 * pDoCount is set. It builds one SQL statement, runs it through DatabaseHandler and maps each row
 * by column position into a DebtorReservationsByStatus. Integer and boolean filter values are
 * written straight into the SQL text, while the two dates are passed as @DateArrival and
 * @DateDepart parameters. Those parameters are added only when the same condition that put them
 * into the SQL text holds. The private DebtorKey struct is a value-equality key that collapses
 * every debtor with an account to one key per account.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        /// <summary>
        /// pReservationStatusID is either a real status ID or the EXCLNoShow value, which switches
        /// to a no-show filter. pAccountID above zero limits rows to that agent account and also
        /// limits the summed transactions to it. Any failure is rethrown wrapped, with the original
        /// as inner exception.
        /// </summary>
        public static async Task<List<DebtorReservationsByStatus>> GetWebResDebtorsByResStatus(bool pDoCount, bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            var allReservationDebtors = new List<DebtorReservationsByStatus>();
            var strSql = new StringBuilder();
            var strSubSql = new StringBuilder();

            try
            {
                // Correlated subquery that sums SxInvoiceTransaction.Amount for payment links on
                // non-cancelled invoices of the outer reservation. It relies on the outer query's
                // SdReservations alias, so it only works when embedded in the SELECT built below.
                // ISNULL turns "no matching rows" into 0 rather than NULL, so the addition on the
                // amount column never yields NULL because of this part.
                strSubSql.Append("(SELECT ISNULL(SUM(SxInvoiceTransaction.Amount), 0) FROM SxInvoiceTransaction WITH (NOLOCK)");
                strSubSql.Append(" INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID");
                strSubSql.Append(" INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID");
                strSubSql.Append(" WHERE (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                strSubSql.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                strSubSql.Append(" AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SdTransactions.PaymentTypeID IS NOT NULL) AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ")");
                strSubSql.Append(" AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                strSubSql.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                // SQL evaluates AND before OR, so from here the WHERE is a second condition group:
                // it keeps allocated, uncancelled payments whose transaction has an ExpenseTypeID.
                // The first group requires a PaymentTypeID.
                strSubSql.Append(" OR (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                strSubSql.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                strSubSql.Append(" AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdInvoices.AccountID IS NOT NULL)");
                strSubSql.Append(" AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID) AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")");
                strSubSql.Append(" AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdTransactions.ExpenseTypeID IS NOT NULL))");

                if (pDoCount)
                {
                    strSql.Append("SELECT COUNT(SdReservations.ReservationID)");
                }
                else
                {
                    strSql.Append("SELECT SdReservations.ReservationID");
                    // Guest name is first and last name joined by a space. Either missing part
                    // becomes an empty string, so a contact with only a last name gives a leading
                    // space.
                    strSql.Append(",(SELECT ISNULL(Firstname,'') + ' ' + ISNULL(Lastname,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID)");
                    strSql.Append(",(SELECT P.Name + ' - ' + P.Description FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdReservations.ProductID)");
                    strSql.Append(",SdReservations.DateArrival");
                    strSql.Append(",SdReservations.DateDepart");
                    // Sum of all uncancelled transactions on the reservation. When an account is
                    // given, only that account's transactions count.
                    string strSubQuery = "SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID" + (pAccountID > 0 ? " AND SdTransactions.AccountID = " + pAccountID : "");
                    // Amount column is the transaction sum plus the payment sum. ROUND with a
                    // third argument of 1 truncates instead of rounding, so 123.456 becomes
                    // 123.45, not 123.46.
                    strSql.Append(",ROUND(((" + strSubQuery + ") + " + strSubSql.ToString() + "), 2, 1)");
                    strSql.Append(",SdReservations.ReservationStatusID");
                }

                strSql.Append(" FROM SdReservations WITH (NOLOCK)");
                strSql.Append(" INNER JOIN SdlReservationStatuses WITH (NOLOCK) ON SdReservations.ReservationStatusID=SdlReservationStatuses.ReservationStatusID");
                strSql.Append(" WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true));

                // EXCLNoShow is not matched as a status ID. It selects every no-show reservation
                // whose status is not Cancelled. Any other value selects that exact status and
                // excludes no-shows.
                if (pReservationStatusID == (int)SdlDictionary.eReservationStatus.EXCLNoShow)
                {
                    strSql.Append(" AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationStatuses.ReservationStatusID <>" + (int)SdlDictionary.eReservationStatus.Cancelled);
                }
                else
                {
                    strSql.Append(" AND SdReservations.ReservationStatusID=" + pReservationStatusID + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false));
                }

                if (pAccountID > 0) strSql.Append(" AND SdReservations.Agent_AccountID=" + pAccountID);

                // Here @DateArrival carries pStartDate and @DateDepart carries pEndDate. So the
                // reservation must arrive on or before the start date and depart after the end
                // date, regardless of the names.
                if (pVerifyZeroValueAccom)
                {
                    strSql.Append(" AND SdReservations.DateDepart>@DateDepart AND SdReservations.DateArrival<=@DateArrival");
                    strSql.Append(" AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false));
                    strSql.Append(" AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")");
                    // Keeps only reservations whose night count exceeds the number of non-zero,
                    // uncancelled accommodation transactions transferred from them. For example,
                    // arriving on day 1 and departing on day 4 gives 3 nights, so with 2 such
                    // transactions the reservation is listed.
                    strSql.Append(" AND (DATEDIFF(dd, SdReservations.DateArrival, SdReservations.DateDepart) >");
                    strSql.Append(" (SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK)");
                    strSql.Append(" INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID");
                    strSql.Append(" INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID");
                    strSql.Append(" WHERE SdlProductTypes.ProductTypeType=" + (int)ProductType.Accommodation);
                    strSql.Append(" AND SdTransactions.Amount<>0 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransferedFrom_ReservationID=SdReservations.ReservationID))");
                }
                else if (pStartDate.Date != DateTime.MinValue.Date && pEndDate.Date != DateTime.MaxValue.Date)
                {
                    strSql.Append(" AND SdReservations.DateDepart >= @DateArrival AND SdReservations.DateArrival < @DateDepart");
                    strSql.Append(" AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false));
                    strSql.Append(" AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")");
                }

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSql.ToString());

                    // This condition must match the one that added the placeholders, or the
                    // command would reference an undeclared parameter or carry an unused one.
                    if (pVerifyZeroValueAccom || (pStartDate.Date != DateTime.MinValue.Date && pEndDate.Date != DateTime.MaxValue.Date))
                    {
                        // In the pVerifyZeroValueAccom branch the start date may still be
                        // DateTime.MinValue. That value is below the smallest value SQL datetime
                        // accepts, so it is replaced with SqlDateTime.MinValue.
                        DB.AddParameter("@DateArrival", System.Data.DbType.DateTime, pStartDate.Date == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : pStartDate.Date, System.Data.ParameterDirection.Input);
                    }

                    if (pVerifyZeroValueAccom || (pStartDate.Date != DateTime.MinValue.Date && pEndDate.Date != DateTime.MaxValue.Date))
                        DB.AddParameter("@DateDepart", System.Data.DbType.DateTime, pEndDate.Date, System.Data.ParameterDirection.Input);

                    // Columns are read by position, so the order 0 to 6 must stay in step with the
                    // select list built in the non-count branch.
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var reservationDebtor = new DebtorReservationsByStatus();

                            reservationDebtor.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            reservationDebtor.GuestName = await DB.SQLGetString(SQLdta, 1);
                            reservationDebtor.ProductName = await DB.SQLGetString(SQLdta, 2);
                            reservationDebtor.DateArrival = await DB.SQLGetDateTime(SQLdta, 3);
                            reservationDebtor.DateDepart = await DB.SQLGetDateTime(SQLdta, 4);
                            reservationDebtor.Amount = await DB.SQLGetDecimal(SQLdta, 5);
                            reservationDebtor.ReservationStatusID = await DB.SQLGetId(SQLdta, 6);

                            allReservationDebtors.Add(reservationDebtor);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure, including SQL and mapping errors, so callers see one
                // exception type with the cause kept as the inner exception.
                throw new Exception("BelraBex.SdhDebtors : Error GetWebResDebtorsByResStatus()...", ex);
            }

            return allReservationDebtors;
        }

        /// <summary>
        /// Key that identifies a debtor. An account debtor is identified by account alone, and a
        /// debtor without an account by reservation plus contact.
        /// </summary>
        private struct DebtorKey : IEquatable<DebtorKey>
        {
            public readonly int AccountID;
            public readonly int ReservationID;
            public readonly int ContactID;

            /// <summary>
            /// Any positive account ID wins and the other two fields are forced to -1. So (5, 10,
            /// 20) and (5, 11, 21) are equal keys. Any non-positive account becomes -1, so (0, 10,
            /// 20) and (-3, 10, 20) are also equal.
            /// </summary>
            public DebtorKey(int pAccountID, int pReservationID, int pContactID)
            {
                if (pAccountID > 0)
                {
                    this.AccountID = pAccountID;
                    this.ReservationID = -1;
                    this.ContactID = -1;
                }
                else
                {
                    this.AccountID = -1;
                    this.ReservationID = pReservationID;
                    this.ContactID = pContactID;
                }
            }

            /// <summary>
            /// Field-by-field comparison. This is only meaningful because the constructor has
            /// already normalised the unused fields to -1.
            /// </summary>
            public bool Equals(DebtorKey pOther)
            {
                return
                    this.AccountID == pOther.AccountID
                    && this.ReservationID == pOther.ReservationID
                    && this.ContactID == pOther.ContactID
                ;
            }

            public override bool Equals(object pObj)
            {
                // A null or any non-DebtorKey object gives false. A boxed DebtorKey is unboxed and
                // compared with the typed overload.
                return pObj is DebtorKey && this.Equals((DebtorKey)pObj);
            }
        }
    }
}
