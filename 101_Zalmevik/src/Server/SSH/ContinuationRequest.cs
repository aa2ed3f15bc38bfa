namespace Zalmevik.Server.SSH
{
    /// <summary>
    /// A prompt sent to the client during a continued login, with whether the typed answer should
    /// be echoed back.
    /// </summary>
    public class ContinuationRequest
    {
        public string Prompt { get; set; } 
        public bool EchoResponse { get; set; }

        public override string ToString()
        {
            return $"Prompt = '{Prompt ?? "<none>"}', EchoResponse={EchoResponse}";
        }
    }
}
