// Stands in for Mono.Android's Android.Views.LayoutInflater: builds views from the app's embedded layout XML.
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Webkit;
using Android.Widget;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		LayoutInflater(Context context) { this.context = context; }

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var v = Build(Host.Layout(resource));
			if (!attachToRoot)
				return v;
			root.AddView(v);
			return root;
		}

		View Build(XElement e)
		{
			if (e.Name.LocalName == "include")
				return Build(Host.Layout(Host.Id("layout", ((string)e.Attribute("layout")).Substring(8))));
			string A(string name) => (string)e.Attribute(Host.A + name);
			// An unknown tag gives a plain ViewGroup here, where Android throws an
			// InflateException; only id, gone visibility, text and hint are read.
			View v = e.Name.LocalName.Split('.').Last() switch {
				"LinearLayout" => new LinearLayout(context),
				"RelativeLayout" => new RelativeLayout(context),
				"ScrollView" => new ScrollView(context),
				"DrawerLayout" => new DrawerLayout(context),
				"ListView" => new ListView(context),
				"GridView" => new GridView(context),
				"TextView" => new TextView(context),
				"EditText" => new EditText(context),
				"Button" => new Button(context),
				"CheckBox" => new CheckBox(context),
				"Switch" => new Switch(context),
				"ImageView" => new ImageView(context),
				"ProgressBar" => new ProgressBar(context),
				"WebView" => new WebView(context),
				_ => new ViewGroup(context)
			};
			var id = A("id");
			if (id != null)
				v.Id = Host.Id("id", id.Substring(id.IndexOf('/') + 1));
			if (A("visibility") == "gone")
				v.Visibility = ViewStates.Gone;
			if (v is TextView t) {
				t.Text = Host.Text(A("text"));
				t.Hint = Host.Text(A("hint"));
			}
			if (v is ViewGroup g)
				foreach (var k in e.Elements())
					g.AddView(Build(k));
			return v;
		}
	}
}
