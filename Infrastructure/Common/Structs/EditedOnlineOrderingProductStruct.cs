namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A product of online ordering as edited by the user.
    /// </summary>
    public struct EditedOnlineOrderingProductStruct
    {
    }
}
