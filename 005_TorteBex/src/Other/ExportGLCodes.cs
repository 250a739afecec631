using System;
using Infrastructure.Common.Models;

namespace TorteBex.Other
{
    /// <summary>
    /// The GL codes as a spreadsheet.
    /// </summary>
    public class ExportGLCodes
    {
        /// <summary>
        /// The spreadsheet of pData.
        /// </summary>
        public ExportGLCodes(SdlGLCodesWeb pData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The spreadsheet.
        /// </summary>
        public byte[] GetBytes()
        {
            throw new NotImplementedException();
        }
    }
}
