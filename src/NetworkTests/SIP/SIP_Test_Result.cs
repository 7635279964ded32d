/*
 * Holds a SIP test outcome: output status text, round-trip time, and the address that answered,
 * which stays empty unless the test succeeded.
 */
using System;

namespace pilot_agent.NetworkTests.SIP
{
    public class SIP_Test_Result
    {
        public string output = String.Empty;

        public double rtt;

        public string ipaddress = String.Empty;

        public SIP_Test_Result()
        {
        }

        public SIP_Test_Result(string output_, double rtt_, string ipaddress_)
        {
            output = output_;
            rtt = rtt_;
            ipaddress = ipaddress_;
        }
    }
}
