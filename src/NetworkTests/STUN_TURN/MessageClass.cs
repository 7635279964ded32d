namespace pilot_agent.NetworkTests.STUN_TURN
{
    /// <summary>
    /// STUN message classes.
    /// </summary>
    public enum MessageClass : ushort
    {
        /// <summary>
        /// Request message.
        /// </summary>
        Request = 0,

        /// <summary>
        /// Indication message.
        /// </summary>
        Indication = 1,

        /// <summary>
        /// Success response message.
        /// </summary>
        Success = 2,

        /// <summary>
        /// Error response message.
        /// </summary>
        Error = 3
    }
}
