namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// The logger that a class holds. Nothing in this library writes to it yet.
    /// </summary>
    public interface IGTPLog
    {
    }
}
