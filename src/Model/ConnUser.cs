/*
 * Holds one connection's state: its ID, an authentication flag that starts false, and the
 * CAPAgentService session given at construction.
 */
using pilot_agent.WebSock.Service;

namespace pilot_agent.Model
{
    public class ConnUser
    {
        public string ConnectionID = string.Empty;

        public bool Authenticated = false;

        public CAPAgentService objSession = null;

        public ConnUser(string connID, CAPAgentService objSession_)
        {
            ConnectionID = connID;
            objSession = objSession_;
        }
    }
}
