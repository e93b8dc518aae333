/*
 * An empty class with no members besides its parameterless constructor.
 */
namespace zero
{
    public class StartBackgroundUpload
    {
        public StartBackgroundUpload() { }
    }
}
