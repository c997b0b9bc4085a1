namespace Zalvomex.Common
{
    /// <summary>
    /// Folders of the offline store and the base URL of the Zalvomex API, which ends with "/".
    /// </summary>
    public interface ISettings
    {
        string RepositoryPath { get; }
        string RepositoryPathForFiles { get; }
        string TempPathForDownloads { get; }
        string ApiBaseUrl { get; }
    }
}
