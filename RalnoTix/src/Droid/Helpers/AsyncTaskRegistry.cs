using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RalnoTix.Droid.Helpers
{
	/// <summary>
	/// Keeps the tokens handed out by an activity, so CancelAll can drop late results when it is
	/// destroyed.
	/// </summary>
	public class AsyncTaskRegistry
	{
		readonly List<CancellationTokenSource> tokens = new List<CancellationTokenSource>();

		public CancellationTokenSource ProvideToken()
		{
			var token = new CancellationTokenSource();
			lock (tokens)
				tokens.Add(token);
			return token;
		}

		public CancellationTokenSource RegisterAsyncTask(Action<CancellationTokenSource> action)
		{
			var token = ProvideToken();
			Task.Run(() => action(token));
			return token;
		}

		public void CancelAll()
		{
			lock (tokens) {
				tokens.ForEach(t => t.Cancel());
				tokens.Clear();
			}
		}
	}
}
