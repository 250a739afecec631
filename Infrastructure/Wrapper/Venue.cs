using System;

namespace Wrapper
{
    /// <summary>
    /// Converts venue settings to the web services' form.
    /// </summary>
    public class Venue
    {
    }
}
