namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An entry of a selection list.
    /// </summary>
    public class ComboStruct
    {
        public int ID { get; set; }

        public string Text { get; set; }
    }
}
