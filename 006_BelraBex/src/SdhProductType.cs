using System;

namespace BelraBex
{
    /// <summary>
    /// Product types.
    /// </summary>
    public class SdhProductType
    {
    }
}
