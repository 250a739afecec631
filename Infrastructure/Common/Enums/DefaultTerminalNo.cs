namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The default terminal numbers that transactions are posted on.
    /// </summary>
    public enum DefaultTerminalNo
    {
        One,
        T101,
        T201,
        T301,
    }
}
