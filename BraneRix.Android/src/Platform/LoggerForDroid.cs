using Zalvomex.Common;

namespace BraneRix.Android.Platform
{
    /// <summary>
    /// The app's ILogger, registered by MainActivity.
    /// </summary>
    public class LoggerForDroid : ILogger
    {
    }
}
