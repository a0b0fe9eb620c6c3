// Stand-in for Xamarin.Android's Android.Widget, the support Toolbar and the design library's views:
// only the widgets the app's layouts use and the members its code calls.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    /// <summary>Stand-in for Android.Widget.TextView.</summary>
    public class TextView : View
    {
        string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                CheckThread();
                _text = value ?? "";
            }
        }

        public string Hint { get; set; }

        internal override void Inflate(XElement element, LayoutInflater inflater)
        {
            base.Inflate(element, inflater);
            _text = Host.Text((string)element.Attribute(Host.AndroidNs + "text")) ?? "";
            Hint = Host.Text((string)element.Attribute(Host.AndroidNs + "hint"));
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    /// <summary>Stand-in for Android.Widget.CheckBox: a click toggles it.</summary>
    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context)
        {
        }

        /// <summary>
        /// Setting Checked runs no thread check and raises no change event, unlike Android's
        /// CompoundButton, which notifies its listener.
        /// </summary>
        public bool Checked { get; set; }

        public override bool PerformClick()
        {
            // A disabled CheckBox is not toggled and returns false here. Android's CompoundButton
            // toggles on performClick whatever its enabled state.
            if (Enabled)
                Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class ImageButton : View
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class DatePicker : View
    {
        public DatePicker(Context context) : base(context)
        {
        }

        /// <summary>The latest date that can be picked, in milliseconds since 1970.</summary>
        public long MaxDate { get; set; } = long.MaxValue;
    }

    /// <summary>Stand-in for Android.Widget.AdapterView: a view whose rows come from an adapter.</summary>
    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter _adapter;

        protected AdapterView(Context context) : base(context)
        {
        }

        public BaseAdapter Adapter
        {
            get => _adapter;
            set
            {
                CheckThread();
                _adapter = value;
            }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public int Position { get; set; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public int Position { get; set; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(int position)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position });
            return ItemClick != null;
        }
    }

    /// <summary>Stand-in for Android.Widget.Spinner: one entry of its adapter is selected.</summary>
    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public int SelectedItemPosition { get; private set; }

        public object SelectedItem => Adapter != null && SelectedItemPosition < Adapter.Count ? Adapter.GetItem(SelectedItemPosition) : null;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// ItemSelected is raised at once and on every call, even when the position does not
        /// change. Android delivers onItemSelected later, on layout, and only when the selection
        /// changes.
        /// </summary>
        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs { Position = position });
        }
    }

    /// <summary>Stand-in for Android.Widget.BaseAdapter.</summary>
    public abstract class BaseAdapter
    {
        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual object GetItem(int position) => null;
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override object GetItem(int position) => this[position];
    }

    /// <summary>Stand-in for Android.Widget.ArrayAdapter: one text row an item.</summary>
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context _context;
        readonly IList<T> _items;

        /// <summary>
        /// The row resource id is ignored.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            _context = context;
            _items = objects;
        }

        public override T this[int position] => _items[position];

        public override int Count => _items.Count;

        public override long GetItemId(int position) => position;

        /// <summary>
        /// A new TextView is built for every row, and convertView is never reused.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return new TextView(_context) { Text = _items[position]?.ToString() };
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>Stand-in for Android.Widget.Toast: the device shows its text.</summary>
    public class Toast
    {
        string _text;

        /// <summary>
        /// The duration is ignored. Show appends the text to the shared Host.Toasts list under its
        /// lock instead of displaying it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show()
        {
            lock (Host.Toasts)
                Host.Toasts.Add(_text);
        }
    }
}

namespace Android
{
    /// <summary>Stand-in for the framework's own resources.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
        }
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>Stand-in for the support Toolbar: it shows the action bar's title.</summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public string Title { get; set; }
    }
}

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : Android.Widget.ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }
    }

    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }
    }
}
