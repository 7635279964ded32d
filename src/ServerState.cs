/*
 * Two server states, Stopped and Running, with the explicit values 0 and 1.
 */
namespace pilot_agent
{
    public enum ServerState
    {
        Stopped = 0,

        Running = 1
    }
}
