namespace pilot_agent.NetworkTests.STUN_TURN
{
    /// <summary>
    /// STUN message methods.
    /// </summary>
    public enum MessageMethod : ushort
    {
        /// <summary>
        /// Binding method.
        /// </summary>
        Binding = 0x001
    }
}
