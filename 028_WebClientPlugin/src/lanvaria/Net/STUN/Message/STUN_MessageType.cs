namespace lanvaria.Net.STUN.Message
{
    /// <summary>
    /// Specifies STUN message type.
    /// </summary>
    public enum STUN_MessageType
    {
        /// <summary>
        /// Binding Request.
        /// </summary>
        BindingRequest = 0x0001,

        /// <summary>
        /// Binding Response.
        /// </summary>
        BindingResponse = 0x0101,

        /// <summary>
        /// Binding Error Response.
        /// </summary>
        BindingErrorResponse = 0x0111,

        /// <summary>
        /// Shared Secret Request.
        /// </summary>
        SharedSecretRequest = 0x0002,

        /// <summary>
        /// Shared Secret Response.
        /// </summary>
        SharedSecretResponse = 0x0102,

        /// <summary>
        /// Shared Secret Error Response.
        /// </summary>
        SharedSecretErrorResponse = 0x0112
    }
}
