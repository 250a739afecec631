using System;

namespace BelraBex
{
    /// <summary>
    /// Sales sub categories of products.
    /// </summary>
    public class SalesSubCategory
    {
    }
}
