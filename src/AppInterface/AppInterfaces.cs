/*
 * Declares one-member contracts for checking and enabling GPS, placing a call, encrypting a token,
 * showing a message and making an HTTPS request.
 */
namespace Civic.AppInterface
{
    public interface GetGPS
    {
        bool GPSSetting();
    }

    public interface ICall
    {
        void callTo(string number);
    }

    public interface IEnableGPS
    {
        void EnableGps();
    }

    public interface IEncryption
    {
        string encryption(string tkn);
    }

    public interface IToast
    {
        void Msg(string msg);
    }

    public interface IhttpsRequest
    {
        void httpsRequest();
    }
}
