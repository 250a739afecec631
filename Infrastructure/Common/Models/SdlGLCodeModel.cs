using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A GL code of the venue (SdlGLCodes) and the product, category, subcategory or revenue centre that posts to it.
    /// </summary>
    public class SdlGLCodeModel
    {
        public int GLCodeID;
        public int ProductID;
        public int CategoryID;
        public int SubCategoryID;
        public bool IsNonAccom;
        public string GLAccount;
        public string GLAccountDescription;
    }
}
