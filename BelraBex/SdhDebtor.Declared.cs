namespace BelraBex
{
    /// <summary>
    /// Members of SdhDebtor that its other pieces use and none of them holds.
    /// </summary>
    public partial class SdhDebtor
    {
        /// <summary>
        /// The table hint that reads without waiting for locks.
        /// </summary>
        private const string WITH_DIRTY_READ_STRING = " WITH (NOLOCK)";
    }
}
