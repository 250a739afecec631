/*
 * Reads the venue's foreign currencies and turns a currency ID into its code for display.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The venue's foreign currencies.
    /// </summary>
    public class SdhCurrency
    {
        /// <summary>
        /// The name of the currency pCurrencyID.
        /// </summary>
        public static string GetCurrencyName(int pCurrencyID)
        {
            // Searches the cached currency list, not the database.
            SdhCurrencyModel currency = SdlCache.Currencies.Find(pCurrency => pCurrency.CurrencyID == pCurrencyID);
            // An unknown ID gives an empty string; otherwise CurrencyCodes maps the currency's
            // number to its code.
            return currency == null ? "" : SdlCache.CurrencyCodes.GetCode(currency.CurrencyNumber);
        }

        /// <summary>
        /// The venue's foreign currencies (SdlCurrencies).
        /// </summary>
        public static List<SdhCurrencyModel> LoadAll()
        {
            System.Data.DataTable rows = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT CurrencyID,CurrencyNumber,Symbol FROM SdlCurrencies WITH (NOLOCK) ORDER BY CurrencyID", "", null).Result);
            // CurrencyNumber is read with the same ID reader as CurrencyID, and rows come in
            // CurrencyID order.
            return SdhQuery.Items(rows, row => new SdhCurrencyModel { CurrencyID = DBUtils.SQLObjectGetId(row[0]), CurrencyNumber = DBUtils.SQLObjectGetId(row[1]), Symbol = Convert.ToString(row[2]) });
        }
    }
}
