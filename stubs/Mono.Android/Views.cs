// Stand-in for Xamarin.Android's Android.Views and Android.Views.Animations: views, their inflation from the
// app's layout XML (element name -> view type, @+id/x -> Resource.Id.x), menus and animations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    /// <summary>Stand-in for Android.Views.View.</summary>
    public class View
    {
        ViewStates _visibility;

        public View(Context context)
        {
        }

        public int Id { get; set; } = -1;
        public bool Enabled { get; set; } = true;

        public ViewStates Visibility
        {
            get => _visibility;
            set
            {
                CheckThread();
                _visibility = value;
            }
        }

        public event EventHandler Click;

        /// <summary>Only the UI thread may change a view, as on Android.</summary>
        protected static void CheckThread()
        {
            if (!Host.OnUiThread)
                throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
        }

        public virtual bool PerformClick()
        {
            // Unlike Android, where performClick calls the listener whether or not the view is
            // enabled, a disabled view here runs no handler. This stub also returns true even when
            // no Click handler is attached.
            if (!Enabled)
                return false;
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id) => Find(id);

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>
        /// Does nothing: no animation runs in this stub.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
        }

        /// <summary>Reads the attributes of the view's layout element.</summary>
        internal virtual void Inflate(XElement element, LayoutInflater inflater)
        {
            var id = (string)element.Attribute(Host.AndroidNs + "id");
            if (id != null)
                Id = Host.ResourceId(id);
            var visibility = (string)element.Attribute(Host.AndroidNs + "visibility");
            if (visibility != null)
                _visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
        }
    }

    /// <summary>Stand-in for Android.Views.ViewGroup.</summary>
    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        internal override View Find(int id) => base.Find(id) ?? _children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override void Inflate(XElement element, LayoutInflater inflater)
        {
            base.Inflate(element, inflater);
            foreach (var child in element.Elements())
                _children.Add(inflater.Create(child));
        }
    }

    /// <summary>Stand-in for Android.Views.LayoutInflater: builds views from the app's layout XML.</summary>
    public class LayoutInflater
    {
        readonly Context _context;

        LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>
        /// Root and attachToRoot are ignored and the view is never attached, unlike Android, which
        /// adds the view to root when attachToRoot is true.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            return Create(Host.Load("Layout", "layout", resource));
        }

        internal View Create(XElement element)
        {
            var name = element.Name.LocalName;
            var typeName = name.Contains('.')
                ? string.Join(".", name.Split('.').Select(p => char.ToUpper(p[0]) + p.Substring(1)))
                : "Android.Widget." + name;
            var type = typeof(View).Assembly.GetType(typeName) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            if (type == null)
                throw new InflateException("Binary XML file: Error inflating class " + name);
            var view = (View)Activator.CreateInstance(type, _context);
            view.Inflate(element, this);
            return view;
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
    }

    /// <summary>An options menu of the action bar.</summary>
    public class Menu : IMenu
    {
        internal readonly List<IMenuItem> Items = new List<IMenuItem>();

        public int Size() => Items.Count;

        public IMenuItem GetItem(int index) => Items[index];

        internal class Item : IMenuItem
        {
            public int ItemId { get; set; }
            public string Title { get; set; }
        }
    }

    /// <summary>Stand-in for Android.Views.MenuInflater: reads the app's menu XML.</summary>
    public class MenuInflater
    {
        public MenuInflater(Context context)
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            // Only item elements directly under the menu root are read, so items inside group or
            // submenu elements are skipped, unlike Android's MenuInflater.
            foreach (var item in Host.Load("Menu", "menu", menuRes).Elements("item"))
            {
                ((Menu)menu).Items.Add(new Menu.Item
                {
                    ItemId = Host.ResourceId((string)item.Attribute(Host.AndroidNs + "id")),
                    Title = Host.Text((string)item.Attribute(Host.AndroidNs + "title"))
                });
            }
        }
    }
}

namespace Android.Views.Animations
{
    /// <summary>Stand-in for an animation: loaded from the app's anim XML, drawn by nothing.</summary>
    public class Animation
    {
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id)
        {
            // The anim XML is only loaded, and a blank Animation is returned.
            Host.Load("Animation", "anim", id);
            return new Animation();
        }
    }
}
