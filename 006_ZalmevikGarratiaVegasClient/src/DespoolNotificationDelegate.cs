namespace Zalmevik.Garratia.Vegas.Client
{
    /// <summary>
    /// A method invoked by the Broker when it processes a packet that
    /// was previously spooled.
    /// </summary>
    /// <param name="constructor">The arguments passed to the writer that originally added
    /// this request to the queue.</param>
    /// <param name="input">The packet that was processed.</param>
    /// <param name="output">The answer packet, or null if no answer was requested.</param>
    public delegate void DespoolNotificationDelegate(byte[] constructor, byte[] input, byte[] output);
}
