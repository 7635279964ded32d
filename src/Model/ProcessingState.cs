/*
 * Processing states for a job, held in the pState field of JobBO.
 */
namespace pilot_agent.Model
{
    public enum ProcessingState
    {
        Pending,
        InProcess ,
        Completed,
        InProcess_NoResponseRequired
    }
}
