using System;

namespace BelraBex
{
    /// <summary>
    /// The Pastel export under its older name: every member is SdlPastelExport's.
    /// </summary>
    public class GarletorPastelExport : SdlPastelExport
    {
        public GarletorPastelExport(int pPastelExportID, DateTime pExportDate, bool pIsDayEnd) : base(pPastelExportID, pExportDate, pIsDayEnd)
        {
        }
    }
}
