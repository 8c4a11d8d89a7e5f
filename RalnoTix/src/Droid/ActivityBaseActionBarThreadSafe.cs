/*
 * AppCompat activity base that starts background work through an AsyncTaskRegistry. When the
 * activity is destroyed it cancels every token it handed out, so late callbacks see a cancelled
 * token.
 */
using System;
using System.Threading;
using RalnoTix.Droid.Helpers;

namespace RalnoTix.Droid
{
	public class ActivityBaseActionBarThreadSafe : Android.Support.V7.App.AppCompatActivity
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
