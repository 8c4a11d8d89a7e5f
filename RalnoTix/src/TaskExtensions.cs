/*
 * Small helpers that report whether a task finished normally and whether a cancellation source
 * still allows work. The activities call CanExecute before applying async results to their views.
 */
using System.Threading;
using System.Threading.Tasks;

namespace RalnoTix
{
	public static class TaskExtensions
	{
		public static bool IsSuccess(this Task task)
		{
			return  task.IsCompleted && ! task.IsFaulted && ! task.IsCanceled; 
		}


		public static bool CanExecute(this CancellationTokenSource cancellationTokenSource)
		{
			return cancellationTokenSource.IsCancellationRequested == false;
		}


		public static bool CanExecute(this CancellationTokenSource cancellationTokenSource, Task task )
		{
			return (cancellationTokenSource.IsCancellationRequested == false
				&& task.IsFaulted == false && task.IsCanceled == false && task.IsCompleted == true );
		}

	}
}
