/*
 * Contract for a communication service that starts, stops, registers authentication and reports
 * whether it is running.
 */
namespace pilot_agent.WebSock.Interface
{
    public interface ICommsService
    {
        bool Start(string ipAddr, int port, bool RunSecure);

        bool Stop();

        bool RegisterAuthService();

        bool IsServiceRunning();
    }
}
