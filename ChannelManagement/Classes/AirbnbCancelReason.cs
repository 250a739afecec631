/*
 * Converts the shared AirbnbCancelReason into the local class, copying the reason text and each
 * sub-reason into a new list, so SubReasons is never null and later changes to the source list do
 * not show here.
 */
using System.Collections.Generic;

namespace ChannelManagement.Classes
{
    public class AirbnbCancelReason
    {
        public string Reason;
        public List<string> SubReasons;

        public static AirbnbCancelReason Map(Infrastructure.Common.PMS2WEB.Structs.AirbnbCancelReason pReason)
        {
            AirbnbCancelReason result = new AirbnbCancelReason { Reason = pReason.Reason };
            result.SubReasons = new List<string>();
            if (pReason.SubReasons != null && pReason.SubReasons.Count > 0)
            {
                for (int i = 0; i < pReason.SubReasons.Count; i++)
                {
                    result.SubReasons.Add(pReason.SubReasons[i]);
                }
            }
            return result;
        }
    }

}
