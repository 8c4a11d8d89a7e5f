// Stands in for Mono.Android's Android.Views: the view tree, its events and the window.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Gone = 8 }
	public enum MotionEventActions { Down, Up, Move, Cancel, Outside }
	public enum GravityFlags { Start = 8388611 }

	public interface IMenuItem
	{
		int ItemId { get; }
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		internal MotionEvent(MotionEventActions action) { Action = action; }
		public MotionEventActions Action { get; }
	}

	public class Window : Java.Lang.Object
	{
		internal Window(View decorView) { DecorView = decorView; }
		public View DecorView { get; }
	}

	// Views may be touched from any thread; children are kept under a lock.
	public class View : Java.Lang.Object
	{
		internal ViewGroup parent;
		public View(Context context) { Context = context; }
		public Context Context { get; }
		public int Id { get; set; } = -1;
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;

		internal bool Listens => Click != null || Touch != null;
		internal virtual View[] Kids => Array.Empty<View>();

		// A tap: Down and Up to a touch listener (which takes the touch), else a click; a check box toggles first.
		internal void Tap()
		{
			if (!Enabled)
				return;
			if (Touch != null) {
				Touch.Invoke(this, new TouchEventArgs(new MotionEvent(MotionEventActions.Down)));
				Touch.Invoke(this, new TouchEventArgs(new MotionEvent(MotionEventActions.Up)));
				return;
			}
			if (this is Widget.CompoundButton b)
				b.Checked = !b.Checked;
			PerformClick();
		}

		public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

		/// <summary>
		/// A view whose Id is unset (-1) matches FindViewById(-1) here, while Android returns null
		/// for -1.
		/// </summary>
		public View FindViewById(int id) => Id == id ? this : Kids.Select(k => k.FindViewById(id)).FirstOrDefault(v => v != null);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public void Post(Action action)
		{
			if (Context.gen == Host.Gen)
				Host.Post(action);
		}

		/// <summary>
		/// These keep no background, unlike Android, which sets and draws it.
		/// </summary>
		public void SetBackgroundColor(Color color) { }
		public void SetBackgroundDrawable(Drawable d) { }
		public void SetBackgroundResource(int resid) { }

		public class TouchEventArgs : EventArgs
		{
			internal TouchEventArgs(MotionEvent e) { Event = e; }
			public MotionEvent Event { get; }
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> kids = new List<View>();
		public ViewGroup(Context context) : base(context) { }

		public void AddView(View child)
		{
			// Accepts a child that already has a parent, where Android throws
			// IllegalStateException.
			lock (kids) kids.Add(child);
			child.parent = this;
		}

		public void RemoveAllViews()
		{
			// Leaves each removed child's parent set, while Android detaches the children.
			lock (kids) kids.Clear();
		}

		internal override View[] Kids { get { lock (kids) return kids.ToArray(); } }
	}
}
