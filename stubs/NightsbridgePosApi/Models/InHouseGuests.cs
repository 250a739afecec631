// Stand-in for the NightsBridge POS API client (not served by any registry): only what BelraBex calls.
using System.Collections.Generic;

namespace NightsbridgePosApi.Models
{
    /// <summary>
    /// The rooms in-house.
    /// </summary>
    public class InHouseGuests
    {
        public List<HouseGuest> HouseGuests { get; set; }
    }
}
