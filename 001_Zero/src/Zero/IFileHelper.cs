/*
 * Contract that turns a file name into a local path string.
 */
namespace zero
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
