namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The events that send automated correspondence.
    /// </summary>
    public enum AutomatedCorrespondenceType
    {
        ReservationModified,
        TransactionSaved,
    }
}
