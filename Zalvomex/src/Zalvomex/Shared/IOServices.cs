/*
 * Routes the file and directory operations of IIOServices to System.IO, so callers go through the
 * interface instead of static calls. Besides direct pass-throughs, it deletes files whose creation
 * time is older than a given age.
 */
using Zalvomex.Common;
using System;
using System.IO;
using System.Linq;

namespace Zalvomex.Shared
{
    public partial class IOServices : IIOServices
    {
        public StreamWriter GetStreamWriter(string filename)
        {
            return new StreamWriter(filename);
        }

        public StreamReader GetStreamReader(string filename)
        {
            return new StreamReader(filename);
        }

        public bool DirectoryExists(string filename)
        {
            return Directory.Exists(filename);
        }

        public bool CreateDirectory(string directory)
        {
            // Directory.CreateDirectory returns an info object or throws, so this reports true and
            // failures surface as exceptions.
            return (Directory.CreateDirectory(directory) != null);
        }

        public bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public void DeleteFile(string filename)
        {
            File.Delete(filename);
        }

        public string[] GetFiles(string directoryname, string pattern)
        {
            return Directory.GetFiles(directoryname, pattern);
        }

        public string[] GetFiles(string directoryname)
        {
            return Directory.GetFiles(directoryname);
        }

        public void RemoveOutdatedFiles(string directoryname, TimeSpan period)
        {
            // A file is deleted when now minus its local creation time exceeds the period: with a
            // one-day period, a file created 25 hours ago goes and one created 23 hours ago stays.
            // Subdirectories are not searched.
            foreach (var fi in Directory.GetFiles(directoryname).Select(f => new FileInfo(f)).Where(fi => System.DateTime.Now - fi.CreationTime > period))
            {
                fi.Delete();
            }
        }

        public void RemoveOutdatedFile(string filePath, TimeSpan period)
        {
            var fi = new FileInfo(filePath);
            if (System.DateTime.Now - fi.CreationTime > period)
            {
                fi.Delete();
            }
        }

        public string CombineFileToPath(string path, string fileName)
        {
            return Path.Combine(path, fileName);
        }
    }
}
