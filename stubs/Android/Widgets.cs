// Stands in for Mono.Android's Android.Widget, Android.Webkit, Android.Text and Android.Graphics types the app uses.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;

namespace Android.Graphics
{
	public struct Color
	{
		public static Color Transparent => default;

		// The app's views draw nothing, so only the check that the string is a colour remains.
		public static Color ParseColor(string colorString)
		{
			// Returns transparent for any colour. A colour name such as red throws FormatException
			// here, though Android accepts it, and hex without # passes here, where Android
			// throws.
			Convert.ToUInt32(colorString.TrimStart('#'), 16);
			return default;
		}
	}

	public static class PorterDuff
	{
		public enum Mode { Multiply = 13 }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal string name;
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
	}
}

namespace Android.Text
{
	public interface ISpanned { }

	public static class Html
	{
		public static ISpanned FromHtml(string source) => new Spanned(source);

		internal sealed class Spanned : ISpanned
		{
			internal readonly string html;
			internal Spanned(string html) { this.html = html; }
			public override string ToString() => Host.Plain(html);
		}
	}
}

namespace Android.Text.Method
{
	public class LinkMovementMethod : Java.Lang.Object { }
}

namespace Android.Widget
{
	public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
	public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }

	public class ScrollView : ViewGroup
	{
		public ScrollView(Context context) : base(context) { }
		public int ScrollY { get; private set; }
		/// <summary>
		/// Keeps y unclamped and ignores x, while Android's ScrollView clamps the scroll to its
		/// content.
		/// </summary>
		public void ScrollTo(int x, int y) { ScrollY = y; }
	}

	public class TextView : View
	{
		string text = "";
		public TextView(Context context) : base(context) { }
		public event EventHandler TextChanged;
		public string Hint { get; set; }
		public float TextSize { get; set; }
		public LinkMovementMethod MovementMethod { get; set; }

		public string Text
		{
			get => text;
			set {
				text = value ?? "";
				html = null;
				TextChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		// The HTML of formatted text, so its links can be tapped.
		internal string html;
		public ISpanned TextFormatted { set { Text = value.ToString(); html = ((Html.Spanned)value).html; } }
	}

	public class EditText : TextView { public EditText(Context context) : base(context) { Clickable = true; } }
	public class Button : TextView { public Button(Context context) : base(context) { Clickable = true; } }

	public abstract class CompoundButton : Button
	{
		bool on;
		protected CompoundButton(Context context) : base(context) { }
		public event EventHandler CheckedChange;

		public bool Checked
		{
			get => on;
			set {
				if (on == value)
					return;
				on = value;
				CheckedChange?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }
	public class Switch : CompoundButton { public Switch(Context context) : base(context) { } }

	public class ImageView : View
	{
		internal Drawable drawable;
		public ImageView(Context context) : base(context) { }
		public void SetImageDrawable(Drawable drawable) { this.drawable = drawable; }
		public void SetAlpha(int alpha) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public Drawable IndeterminateDrawable { get; } = new Drawable();
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	// Builds a row for every position when the adapter is set; footers follow the rows.
	public abstract class AdapterView : ViewGroup
	{
		BaseAdapter adapter;
		internal readonly List<View> footers = new List<View>();
		protected AdapterView(Context context) : base(context) { }
		public event EventHandler<ItemClickEventArgs> ItemClick;

		public BaseAdapter Adapter
		{
			set {
				adapter = value;
				// Builds every row at once with a null convertView and rebuilds only when Adapter
				// is set again. Android builds only the visible rows, recycles views and refreshes
				// on data-set change notifications.
				RemoveAllViews();
				for (int i = 0; i < (value?.Count ?? 0); i++)
					AddView(value.GetView(i, null, this));
				footers.ForEach(AddView);
			}
		}

		internal void ItemTap(View row)
		{
			var i = Array.IndexOf(Kids, row);
			if (adapter != null && i >= 0 && i < adapter.Count)
				ItemClick?.Invoke(this, new ItemClickEventArgs(i));
		}

		public class ItemClickEventArgs : EventArgs
		{
			internal ItemClickEventArgs(int position) { Position = position; }
			public int Position { get; }
		}
	}

	public class ListView : AdapterView
	{
		public ListView(Context context) : base(context) { }
		public void AddFooterView(View v) { footers.Add(v); }
	}

	public class GridView : AdapterView { public GridView(Context context) : base(context) { } }
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
	}

	// Keeps the HTML it is given; the page finishes on the looper.
	public class WebView : View
	{
		internal WebViewClient client;
		internal string html;
		public WebView(Context context) : base(context) { }
		public WebSettings Settings { get; } = new WebSettings();
		public void SetWebViewClient(WebViewClient client) { this.client = client; }
		/// <summary>
		/// Ignores the MIME type, encoding and base URL and renders nothing, while Android's
		/// WebView loads and displays the page.
		/// </summary>
		public void LoadData(string data, string mimeType, string encoding) => Load(data);
		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Load(data);

		void Load(string data)
		{
			html = data;
			Post(() => client?.OnPageFinished(this, "about:blank"));
		}
	}
}
