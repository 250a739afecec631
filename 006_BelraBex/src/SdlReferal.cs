using System;

namespace BelraBex
{
    public class SdlReferal
    {
        public static string GetName(int pID)
        {
            throw new NotImplementedException();
        }
    }
}
