namespace BelraBex
{
    /// <summary>
    /// The POS tabs under their older name: every member is SdhPosTab's.
    /// </summary>
    public class BrameviaPosTab : SdhPosTab
    {
    }
}
