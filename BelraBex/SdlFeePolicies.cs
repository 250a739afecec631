/*
 * Loads the fee policies of one channel property from SdlFeePolicies, ordered by Code, and maps
 * each row by column position into a model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The fee policies of a channel property.
    /// </summary>
    public class SdlFeePolicies
    {
        /// <summary>
        /// The fee policies of the channel property pChannelPropertyID.
        /// </summary>
        public static async Task<List<SdlFeePoliciesModel>> LoadAll(int pChannelPropertyID)
        {
            // SdhQuery.Rows runs the query with @ID bound to pChannelPropertyID, and
            // SdhQuery.Items applies the mapping to each row. The indexes 0 to 7 follow the
            // SELECT's column order, and only Amount goes through a different helper from the text
            // columns.
            return SdhQuery.Items(await SdhQuery.Rows("SELECT ChargeFrequency,Condition,Coverage,PolicyType,Reserve,Type,Code,Amount FROM SdlFeePolicies WITH (NOLOCK) WHERE ChannelPropertyID=@ID ORDER BY Code",
                "@ID", pChannelPropertyID), lRow => new SdlFeePoliciesModel
            {
                ChargeFrequency = DBUtils.SQLObjectGetString(lRow[0]),
                Condition = DBUtils.SQLObjectGetString(lRow[1]),
                Coverage = DBUtils.SQLObjectGetString(lRow[2]),
                PolicyType = DBUtils.SQLObjectGetString(lRow[3]),
                Reserve = DBUtils.SQLObjectGetString(lRow[4]),
                Type = DBUtils.SQLObjectGetString(lRow[5]),
                Code = DBUtils.SQLObjectGetString(lRow[6]),
                Amount = DBUtils.SQLGetObjectZeroId(lRow[7])
            });
        }
    }
}
