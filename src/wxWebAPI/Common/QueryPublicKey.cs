using Quartz;
using System.Threading.Tasks;

namespace wxWebAPI.Common
{
    /// <summary>
    /// Quartz job whose task body does nothing.
    /// </summary>
    public class QueryPublicKey : IJob
    {
        Task IJob.Execute(IJobExecutionContext context)
        {
            // The task is created but never started, so anything awaiting it would not complete.
            Task task = new Task(() => {

              
            });
            return task;
        }
    }
}
