namespace BelraBex
{
    /// <summary>
    /// Invoice summary settings.
    /// </summary>
    public class InvoiceSetup
    {
        /// <summary>
        /// How invoice lines are summarised. 3 puts all summarisable lines of a reservation on one
        /// line; 5 is handled as SUMMARISE_BY_TRANS.
        /// </summary>
        public static class SummariseBy
        {
            public const int SUMMARISE_NONE = 0;
            public const int SUMMARISE_BY_PACKAGE = 1;
            public const int SUMMARISE_BY_TRANS = 2;
            public const int SUMMARISE_BY_DATE = 4;
        }
    }
}
