/*
 * Loads one custom rate by copying the same-named columns of its SdCustomRates row into
 * SdhCustomRateModel properties through reflection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The custom rates of reservations.
    /// </summary>
    public class SdhCustomRate
    {
        /// <summary>
        /// Loads the custom rate pCustomRateID.
        /// </summary>
        public static async Task<SdhCustomRateModel> Load(int pCustomRateID)
        {
            SdhCustomRateModel lRate = new SdhCustomRateModel();
            System.Data.DataTable lRows = await SdhQuery.Rows("SELECT * FROM SdCustomRates WITH (NOLOCK) WHERE CustomRateID=@ID", "@ID", pCustomRateID);
            if (lRows.Rows.Count == 0)
            {
                // An unknown ID returns null, even though an empty model was already created.
                return null;
            }
            foreach (System.Reflection.PropertyInfo lProperty in typeof(SdhCustomRateModel).GetProperties())
            {
                // Properties with no matching column keep their default values.
                if (lRows.Columns.Contains(lProperty.Name))
                {
                    object lValue = lRows.Rows[0][lProperty.Name];
                    // Decimal properties receive decimals. Any other matched property is set to a
                    // DefEnums.RateType built from the column's number, so every non-decimal
                    // property with a matching column must be of that type, or SetValue throws.
                    lProperty.SetValue(lRate, lProperty.PropertyType == typeof(decimal) ? DBUtils.SQLObjectGetDecimal(lValue) : (object)(DefEnums.RateType)DBUtils.SQLGetObjectZeroId(lValue));
                }
            }
            return lRate;
        }
    }
}
