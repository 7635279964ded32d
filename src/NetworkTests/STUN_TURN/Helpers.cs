using System.Threading.Tasks;
namespace pilot_agent.NetworkTests.STUN_TURN
{
    public static class Helpers
    {
        /// <summary>
        /// How long, in milliseconds, a test waits for a server's answer.
        /// </summary>
        public const int RequestTimeout = 3000;

        /// <summary>
        /// After a timeout the original task keeps running and is simply no longer awaited.
        /// </summary>
        public static async Task<T> AwaitWithTimeout<T>(this Task<T> task, int timeoutMs)
        {
            await Task.WhenAny(task, Task.Delay(timeoutMs));
            if (!task.IsCompleted)
            {
                throw new System.Exception("Task timed-out");
            }
            return await task;
        }
    }
}
