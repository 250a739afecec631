using System;

namespace BelraBex
{
    public class SdlReservationType
    {
        public static string GetName(int pID)
        {
            throw new NotImplementedException();
        }
    }
}
