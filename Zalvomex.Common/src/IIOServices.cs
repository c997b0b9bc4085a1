/*
 * ServiceStuetzpunktStore calls FileExists before GetStreamReader and disposes the reader it gets,
 * so an implementation should not expect GetStreamReader for a path that does not exist.
 */
using System;
using System.IO;

namespace Zalvomex.Common
{
    /// <summary>
    /// File system access of the offline store.
    /// </summary>
    public interface IIOServices
    {
        StreamWriter GetStreamWriter(string filename);
        StreamReader GetStreamReader(string filename);
        bool DirectoryExists(string filename);
        bool CreateDirectory(string directory);
        bool FileExists(string filename);
        void DeleteFile(string filename);
        string[] GetFiles(string directoryname, string pattern);
        string[] GetFiles(string directoryname);
        void RemoveOutdatedFiles(string directoryname, TimeSpan period);
    }
}
