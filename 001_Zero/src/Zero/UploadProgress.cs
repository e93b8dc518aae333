/*
 * Carries a title and a message string describing upload progress.
 */
namespace zero
{
    public class UploadProgress
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
