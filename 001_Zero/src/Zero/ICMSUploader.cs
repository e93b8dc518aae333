/*
 * Defines a start-and-stop contract: Start takes an integer, Stop takes nothing.
 */
namespace zero
{
    public interface ICMSUploader
    {
        void Start(int oid);
        void Stop();
    }
}
