/*
 * Quartz job whose Execute returns the task of a thread-pool action with an empty body.
 */
using Quartz;
using System.Threading.Tasks;

namespace wxWebAPI.Common
{
    public class QueryPublicKey : IJob
    {
        Task IJob.Execute(IJobExecutionContext context)
        {
            Task task = Task.Run(() => {

              
            });
            return task;
        }
    }
}
