namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// The logger that VALRELIOLogManager gives.
    /// </summary>
    internal class GTPLog : IGTPLog
    {
    }
}
