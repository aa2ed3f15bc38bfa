namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Supplies the agent state to callers; a null result means the state could not be fetched, so
    /// callers must handle null.
    /// </summary>
    public interface IAgentState
    {
        /// <summary>
        /// obtain the current state of the agent
        /// </summary>
        /// <returns>current state of the agent. can be null if the service was not able to fetch the state</returns>
        Zalmevik.DirectAuthorize.Common.AgentState GetAgentState();
    }
}
