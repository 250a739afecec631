using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The HTML document templates and the documents built from them.
    /// </summary>
    public class SdhHTMLDoc : SdhHTMLDocModel
    {
        /// <summary>
        /// Loads the template pHTMLDocID.
        /// </summary>
        public static async Task<SdhHTMLDoc> Load(int pHTMLDocID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The ID of the venue's template of pType.
        /// </summary>
        public static async Task<int> GetHTMLDocID(HTMLDocType pType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The invoice type that pDocument prints, for an account or a guest.
        /// </summary>
        public static InvoiceType MapInvoiceType(SdhHTMLDoc pDocument, bool pIsAccount)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the data of custom documents and returns their IDs.
        /// </summary>
        public static async Task<List<int>> SaveCustomDocData(List<CustomDocsData> pData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the saved custom documents pIDs with their variables filled in.
        /// </summary>
        public static async Task<List<SdhHTMLDoc>> LoadHTMLDocWithVariables(List<int> pIDs, bool pPreview)
        {
            throw new NotImplementedException();
        }
    }
}
