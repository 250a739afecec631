namespace DatabaseHandlers
{
    /// <summary>
    /// The SQL commands that the loads of a batch share.
    /// </summary>
    public class SQLCommandList
    {
    }
}
