/*
 * Declares contracts for asynchronously getting an image stream or path, a video path, and a
 * synchronous token string.
 */
using System.IO;
using System.Threading.Tasks;

namespace zero
{
    public interface IMediaPicker
    {
        Task <Stream> GetImageStreamAsync();
        Task<string> GetImagePathAsync();
        Task<string> GetVideoPathAsync();

    }

    public interface INativeData
    {
        string GetFCMToken();
    }
}
