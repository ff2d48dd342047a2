/*
 * Runs each action synchronously on the calling thread before Do returns.
 */
namespace VirtualPuck.Utils
{
	public class ImmediateThreadWorker : IThreadWorker
	{		
		public void Do(System.Action action)
		{
			action();
		}
	}
}
