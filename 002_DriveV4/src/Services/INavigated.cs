/*
 * Lets a page receive its parameters once navigation reaches it.
 */
namespace DriveV4.Services
{
    public interface INavigated
    {
        void OnNavigated(object parameters);
    }
}
