using System;

namespace BelraBex
{
    /// <summary>
    /// Sales categories of products.
    /// </summary>
    public class SalesProductType
    {
    }
}
