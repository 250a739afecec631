namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An account that a conference reservation can be billed to.
    /// </summary>
    public struct BillAccount
    {
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public string DisplayText { get; set; }
    }
}
