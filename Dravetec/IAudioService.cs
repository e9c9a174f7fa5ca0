/*
 * Contract: Play from an address and port, and Stop; both return bool.
 */
namespace Dravetec
{
    public interface IAudioService
    {
        bool Play(string address, int port);
        bool Stop();
    }
}
