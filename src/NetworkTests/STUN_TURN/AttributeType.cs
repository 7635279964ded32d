namespace pilot_agent.NetworkTests.STUN_TURN
{
    /// <summary>
    /// STUN attribute types (RFC 5389).
    /// </summary>
    public enum AttributeType : ushort
    {
        /// <summary>
        /// The caller's address as the server saw it, in plain form.
        /// </summary>
        MAPPED_ADDRESS = 0x0001,

        /// <summary>
        /// The caller's address as the server saw it, XORed with the magic cookie.
        /// </summary>
        XOR_MAPPED_ADDRESS = 0x0020,

        /// <summary>
        /// Text naming the software of the sender.
        /// </summary>
        SOFTWARE = 0x8022
    }
}
