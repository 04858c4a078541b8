/*
 * Contract with two parameterless hooks, RunInBackground and OnThreadResponse, for threaded work.
 */
namespace com.fenbenix.td.utils.multithreading
{
    public interface IThreadable
    {
		void RunInBackground();

        void OnThreadResponse();
    }
}
