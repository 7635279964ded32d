using ApplicationLogger;
using pilot_agent.Model;

namespace pilot_agent.NetworkTests.STUN_TURN
{
    /// <summary>
    /// Result of a TURN server test on the UDP channel
    /// </summary>
    public class TURN_UDP_Test_Result
    {
        public double rtt;
        public string output = string.Empty;
        public string ipaddress = string.Empty;
        public TURN_UDP_Test_Result() { }
        /// <summary>
        /// Fields are public and filled by callers. The default constructor leaves both strings
        /// empty and rtt at zero.
        /// </summary>
        public TURN_UDP_Test_Result(string output_, double rtt_, string ipaddress_)
        {
            this.output = output_;
            this.rtt = rtt_;
            this.ipaddress = ipaddress_;
        }
    }
}
