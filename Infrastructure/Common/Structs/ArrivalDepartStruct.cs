namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The arrival and departure options of the rooming list report, as an automated report
    /// stores them in ReportOptionsJson. The files read none of its members.
    /// </summary>
    public struct ArrivalDepartStruct
    {
    }
}
