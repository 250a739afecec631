using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The GL codes as imported from or exported to a spreadsheet.
    /// </summary>
    public class SdlGLCodesWeb
    {
        public List<SdlGLCodeModel> GLCodes { get; set; } = new List<SdlGLCodeModel>();
    }
}
