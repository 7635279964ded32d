namespace pilot_agent.NetworkTests.STUN_TURN
{
    /// <summary>
    /// Enumerates address families.
    /// </summary>
    public enum AddressFamily : byte
    {
        /// <summary>
        /// IP Address Family Version 4.
        /// </summary>
        IPv4 = 0x01,

        /// <summary>
        /// IP Address Family Version 6.
        /// </summary>
        IPv6 = 0x02
    }
} 
