// Stand-in of Android.Views and Android.Widget: plain view objects built from the app's layouts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View
    {
        public View(Context context)
        {
        }

        public int Id { get; set; } = -1;

        public ViewStates Visibility { get; set; } = ViewStates.Visible;

        public bool Enabled { get; set; } = true;

        public event EventHandler Click;

        /// <summary>
        /// A disabled view does not react here, whereas Android's PerformClick calls the click
        /// listener whatever the enabled state.
        /// </summary>
        public bool PerformClick()
        {
            if (!Enabled || Click == null)
            {
                return false;
            }

            Click(this, EventArgs.Empty);
            return true;
        }

        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        /// <summary>
        /// The children that show while this view shows.
        /// </summary>
        public virtual IEnumerable<View> ShownChildren => Enumerable.Empty<View>();

        internal virtual View Find(int id) => Id == id ? this : null;

        internal virtual void ReadAttributes(XElement element)
        {
            Id = AppResources.Reference(element, "id", "Id");
            Enabled = AppResources.Attribute(element, "enabled") != "false";
            var visibility = AppResources.Attribute(element, "visibility");
            Visibility = visibility == null ? ViewStates.Visible : Enum.Parse<ViewStates>(visibility, true);
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public IList<View> Children => _children;

        public override IEnumerable<View> ShownChildren => _children.Where(c => c.Visibility == ViewStates.Visible);

        public void AddView(View child) => _children.Add(child);

        public void RemoveView(View child) => _children.Remove(child);

        public void RemoveAllViews() => _children.Clear();

        internal override View Find(int id) => base.Find(id) ?? _children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public class LayoutInflater
    {
        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>
        /// The inflated view is returned even when it is attached, unlike Android, which then
        /// returns the root.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(AppResources.Xml("layout", "Layout", resource));
            if (attachToRoot)
            {
                root.AddView(view);
            }

            return view;
        }

        /// <summary>
        /// A tag is matched to the stand-in view of the same simple name, so
        /// "android.support.v4.widget.DrawerLayout" makes a DrawerLayout.
        /// </summary>
        private View Create(XElement element)
        {
            var name = element.Name.LocalName.Substring(element.Name.LocalName.LastIndexOf('.') + 1);
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t))
                ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type, _context);
            view.ReadAttributes(element);

            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Create(child));
                }
            }

            return view;
        }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        bool IsVisible { get; }

        IMenuItem SetVisible(bool visible);
    }

    public class Menu : IMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    public class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }

        public bool IsVisible { get; set; } = true;

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }
    }

    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu menu)
        {
            // Items nested in submenus are added to the one menu here, whereas Android puts them
            // in the submenu.
            foreach (var item in AppResources.Xml("menu", "Menu", menuRes).Descendants("item"))
            {
                ((Menu)menu).Items.Add(new MenuItem
                {
                    ItemId = AppResources.Reference(item, "id", "Id"),
                    IsVisible = AppResources.Attribute(item, "visible") != "false"
                });
            }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        internal override void ReadAttributes(XElement element)
        {
            base.ReadAttributes(element);
            Text = AppResources.Attribute(element, "text");
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }
}
