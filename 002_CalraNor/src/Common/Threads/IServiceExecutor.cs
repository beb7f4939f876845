/*
 * Contract for running a service task and returning an integer.
 */
namespace CalraNor.Common.Threads
{

    public interface IServiceExecutor
    {
        int Execute(IServiceTask task);
    }
}
