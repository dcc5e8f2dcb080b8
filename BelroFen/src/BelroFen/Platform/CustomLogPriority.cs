/*
 * Log levels run from 1 to 3, with Debug, Info and INFO as aliases of Information and ERROR as an
 * alias of Error.
 */
namespace BelroFen.Platform
{
    public enum CustomLogPriority 
    {
        Information = 1,
        Warning,
        Error,

        Debug = Information,
        Info = Information,
        INFO = Information,
        ERROR = Error
    }
}
