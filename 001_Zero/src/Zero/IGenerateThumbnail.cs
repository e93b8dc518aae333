/*
 * Contract that returns a Xamarin.Forms image source for a file path.
 */
using Xamarin.Forms;

namespace zero
{
    public interface IGenerateThumbnail
    {
        ImageSource GetThumbnail(string filepath);
    }
}
