namespace Zalvomex.Common
{
    /// <summary>
    /// The platform's logger, registered in ServiceLocator.Current.
    /// </summary>
    public interface ILogger
    {
    }
}
