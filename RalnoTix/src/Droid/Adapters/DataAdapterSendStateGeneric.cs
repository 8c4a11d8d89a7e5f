using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace RalnoTix.Droid.Adapters
{
	/// <summary>
	/// One reading row: label, current state, input for the new state (its hint is the HTML block
	/// messageKey) and an info button.
	/// </summary>
	public class DataAdapterSendStateGeneric
	{
		public event EventHandler<int> StateChanged;
		public event EventHandler DisplayInfoMessge;
		public View View { get; private set; }

		public DataAdapterSendStateGeneric(Context context, string label, string messageKey, int currentState)
		{
			View = LayoutInflater.From(context).Inflate(Resource.Layout.send_state_item, null);
			View.FindViewById<TextView>(Resource.Id.send_state_label).Text = label;
			View.FindViewById<TextView>(Resource.Id.send_state_current).Text = currentState.ToString();

			EditText input = View.FindViewById<EditText>(Resource.Id.send_state_new);
			// Empty or unparsable input is reported as 0.
			input.TextChanged += (sender, e) => {
				int state;
				int.TryParse(input.Text, out state);
				StateChanged?.Invoke(this, state);
			};
			CachableHtmlBlocks.GetRawValue(messageKey).ContinueWith(res => {
				if (res.IsSuccess())
					input.Post(() => input.Hint = res.Result);
			});

			View.FindViewById<Button>(Resource.Id.send_state_info).Click += (sender, e) => DisplayInfoMessge?.Invoke(this, EventArgs.Empty);
		}
	}
}
