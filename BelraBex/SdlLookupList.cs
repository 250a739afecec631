using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// A lookup list (titles, revenue centres, ...) and its search.
    /// </summary>
    public class SdlLookupList
    {
        public List<SdlLookupElement> List { get; set; }

        /// <summary>
        /// The name of the element with the ID in the list.
        /// </summary>
        public static string Search(int pID, List<SdlLookupElement> pList)
        {
            SdlLookupElement element = pList?.Find(pElement => pElement.ID == pID);
            return element == null ? "" : element.name;
        }

        /// <summary>
        /// The list of the rows that pSQL selects: their ID, name and (when selected) description.
        /// </summary>
        public static SdlLookupList Load(string pSQL)
        {
            SdlLookupList lookup = new SdlLookupList { List = new List<SdlLookupElement>() };
            System.Data.DataTable rows = SdlCache.GetDataTable(SdlCache.GetDataSet(pSQL, "", null).Result);
            foreach (System.Data.DataRow row in rows.Rows)
            {
                lookup.List.Add(new SdlLookupElement
                {
                    ID = DBUtils.SQLObjectGetId(row[0]),
                    name = Convert.ToString(row[1]),
                    Description = rows.Columns.Count > 2 ? Convert.ToString(row[2]) : Convert.ToString(row[1])
                });
            }
            return lookup;
        }
    }
}
