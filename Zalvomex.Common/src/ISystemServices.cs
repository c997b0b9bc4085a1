namespace Zalvomex.Common
{
    public interface ISystemServices
    {
        /// <summary>
        /// Shown while a download uses the network.
        /// </summary>
        bool NetworkActivityIndicatorVisible { get; set; }
    }
}
