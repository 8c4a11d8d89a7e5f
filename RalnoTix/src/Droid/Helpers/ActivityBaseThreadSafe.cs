/*
 * Plain Activity base with the same task registry as the AppCompat one. Work registered here gets
 * a token, and OnDestroy cancels and forgets every token handed out.
 */
using System;
using System.Threading;
using Android.App;

namespace RalnoTix.Droid.Helpers
{
	public class ActivityBaseThreadSafe : Activity
	{
		public Action<NetworkStatusResponse, CancellationTokenSource> error_action;
		readonly AsyncTaskRegistry tasks = new AsyncTaskRegistry();

		public CancellationTokenSource RegisterAsyncTask(Action<CancellationTokenSource> action)
		{
			return tasks.RegisterAsyncTask(action);
		}

		public CancellationTokenSource ProvideToken()
		{
			return tasks.ProvideToken();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			tasks.CancelAll();
		}
	}
}
