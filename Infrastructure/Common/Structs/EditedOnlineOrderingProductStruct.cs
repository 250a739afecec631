namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A product of online ordering as edited by the user.
    /// </summary>
    public struct EditedOnlineOrderingProductStruct
    {
        public int TerminalID { get; set; }
        public int ProductID { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public bool IsActive { get; set; }
        public string Image { get; set; }
    }
}
