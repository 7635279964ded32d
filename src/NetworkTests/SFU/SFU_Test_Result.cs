/*
 * Holds an SFU test outcome: an output status text and the round-trip time in milliseconds.
 */
using System;

namespace pilot_agent.NetworkTests.SFU
{
    public class SFU_Test_Result
    {
        public string output = String.Empty;

        public double rtt;

        public SFU_Test_Result()
        { }

        public SFU_Test_Result(string output_, double rtt_)
        {
            output = output_;
            rtt = rtt_;
        }
    }
}
