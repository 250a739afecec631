namespace BelraBex
{
    /// <summary>
    /// The connections of the venue to other systems.
    /// </summary>
    public class IntegrationConnections
    {
        /// <summary>
        /// The groups of integrations, with the numbers of ReportAccountingType for the kind of
        /// export they close (expenses close with the accounting exports).
        /// </summary>
        public static class IntegrationGroup
        {
            public const int Expenses = (int)Infrastructure.Common.Enums.ReportAccountingType.AccountingExport;
        }
    }
}
