/*
 * Returns a new GTPLog, typed as IGTPLog, on every call.
 */
namespace VALRELIO.Runtime.Common.Logging
{
    public static class VALRELIOLogManager
    {
        public static IGTPLog GetLogger<T>()
        {
            return new GTPLog();
        }
    }
}
