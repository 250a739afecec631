/*
 * Reads the transaction rows for one quote and transaction ID from the merchant database and turns
 * each row into a model whose fields are all text. The database name comes from statically
 * imported config values, and the query text comes from a shared constant. Rows are copied in read
 * order into a list that goes back to the caller, and any exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using static BelraBex.ConfigResolver;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        public async Task<List<SdhTransactionModel>> GetSdhTransaction(int pQuoteID, int pTransID)
        {
            try
            {
                var sdhTransactionList = new List<SdhTransactionModel>();
                // The database name joins auth_db and MerchantDBName; `using var` disposes the
                // handler when the try block exits.
                using var db = new DatabaseClass(auth_db + MerchantDBName);
                // These property names must match the parameter names the query expects.
                var finalParameters = new { QuoteID = pQuoteID, SDHTransactionID = pTransID };
                var reader = await db.LoadDataReaderfinal(SqlQueriesConstants.GetSdhTransactionAll, finalParameters);
                while (reader.Read())
                {
                    // Each column is looked up by name and stored through ToString, so amounts,
                    // rates and dates keep their text form rather than being parsed.
                    SdhTransactionModel sdhModel = new SdhTransactionModel
                    {
                        ID = reader["ID"].ToString(),
                        TransDate = reader["TransDate"].ToString(),
                        ReceivedAmount = reader["ReceivedAmount"].ToString(),
                        TargetAmount = reader["TargetAmount"].ToString(),
                        Freight = reader["Freight"].ToString(),
                        QuotedDueAmount = reader["QuotedDueAmount"].ToString(),
                        OriginalAmount = reader["OriginalAmount"].ToString(),
                        QAmount = reader["QAmount"].ToString(),
                        QCurrency = reader["QCurrency"].ToString(),
                        QCurrRate = reader["QCurrRate"].ToString(),
                        QFreight = reader["QFreight"].ToString(),
                        QAccountID = reader["QAccountID"].ToString(),
                        DcRef = reader["DcRef"].ToString(),
                        CountryFrom = reader["CountryFrom"].ToString(),
                        CountryTo = reader["CountryTo"].ToString(),
                        Currency = reader["Currency"].ToString()
                    };
                    sdhTransactionList.Add(sdhModel);
                }
                reader.Close();

                // If no rows match, the list is empty.
                return sdhTransactionList;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
