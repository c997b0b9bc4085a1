/*
 * One planned file change: which media file it is, whether it is deleted, replaced or added, and
 * its content kind.
 */
namespace BraneRix.SharedWikitube.Model
{
    public enum FileAction
    {
        Delete = 0,
        Replace = 1,
        Add = 2
    }

    public enum FileType
    {
        ImageTargetsContainer = 0,
        Model3D = 1
    }

    public class FileUpdateAction
    {
        public MediaFile File;
        public FileAction FileAction;
        public FileType FileType;
    }
}
