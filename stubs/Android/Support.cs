// Stand-in of the Android support libraries: fragments, drawer, toolbar and navigation view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class Fragment
    {
        public Activity Activity { get; private set; }

        public string Tag { get; private set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public string GetString(int resId) => AppResources.GetString(resId);

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            DeviceState.PendingPermissionRequest = new PermissionRequest
            {
                Activity = Activity,
                Permissions = permissions,
                Answer = results => OnRequestPermissionsResult(requestCode, permissions, results)
            };

            // The system's permission dialog covers the activity, which pauses behind it.
            Looper.Post(Activity.PerformPause, 0);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Only OnCreate and OnCreateView run here, with a null state, whereas Android also calls
        /// OnAttach, OnActivityCreated and OnStart around them.
        /// </summary>
        internal void Create(Activity activity, string tag, ViewGroup container)
        {
            Activity = activity;
            Tag = tag;
            OnCreate(null);
            var view = OnCreateView(LayoutInflater.From(activity), container, null);
            if (view != null)
            {
                container.AddView(view);
            }
        }
    }

    public class FragmentManager
    {
        private readonly Activity _activity;
        private readonly Dictionary<int, Fragment> _fragments = new Dictionary<int, Fragment>();

        public FragmentManager(Activity activity)
        {
            _activity = activity;
        }

        public Fragment FindFragmentByTag(string tag) => _fragments.Values.FirstOrDefault(f => tag != null && f.Tag == tag);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>
        /// The old fragment of the container is paused and destroyed, the new one created and,
        /// while the activity is resumed, resumed.
        /// </summary>
        internal void Replace(int containerViewId, Fragment fragment, string tag)
        {
            var container = _activity.FindViewById<ViewGroup>(containerViewId);
            if (_fragments.TryGetValue(containerViewId, out var old))
            {
                if (_activity.IsResumed)
                {
                    old.OnPause();
                }

                old.OnDestroy();
                container.RemoveAllViews();
            }

            _fragments[containerViewId] = fragment;
            fragment.Create(_activity, tag, container);
            if (_activity.IsResumed)
            {
                fragment.OnResume();
            }
        }

        internal void Dispatch(Action<Fragment> step)
        {
            foreach (var fragment in _fragments.Values.ToList())
            {
                step(fragment);
            }
        }
    }

    public class FragmentTransaction
    {
        private readonly FragmentManager _manager;
        private readonly List<Action> _operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _operations.Add(() => _manager.Replace(containerViewId, fragment, tag));
            return this;
        }

        /// <summary>
        /// The operations run at once and 0 is returned, unlike Android, which schedules the commit
        /// on the main thread and returns a negative number when nothing was added to the back
        /// stack.
        /// </summary>
        public int Commit()
        {
            _operations.ForEach(o => o());
            return 0;
        }
    }
}

namespace Android.Support.V4.Widget
{
    public static class GravityCompat
    {
        public const int Start = 8388611;
    }

    public class DrawerLayout : ViewGroup
    {
        private bool _open;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public interface IDrawerListener
        {
        }

        /// <summary>
        /// The listener only animates the toolbar icon, which the stand-in does not draw.
        /// </summary>
        public void AddDrawerListener(IDrawerListener listener)
        {
        }

        /// <summary>
        /// The gravity is ignored and opening or closing takes effect at once without notifying
        /// drawer listeners, whereas Android animates the drawer at that edge.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => _open;

        public void OpenDrawer(int gravity) => _open = true;

        public void CloseDrawer(int gravity) => _open = false;

        /// <summary>
        /// The first child is the content; the drawers after it show only while open.
        /// </summary>
        public override IEnumerable<View> ShownChildren => Children.Where((c, i) => c.Visibility == ViewStates.Visible && (i == 0 || _open));
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public event EventHandler NavigationClick;

        /// <summary>
        /// The user taps the toolbar's navigation (menu) button.
        /// </summary>
        public void PerformNavigationClick() => NavigationClick?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
        public AppCompatActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        /// <summary>
        /// The toolbar shows the activity's Title and options menu, which the launcher prints.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar)
        {
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.Dispatch(f => f.OnResume());
        }

        protected override void OnPause()
        {
            base.OnPause();
            SupportFragmentManager.Dispatch(f => f.OnPause());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SupportFragmentManager.Dispatch(f => f.OnDestroy());
        }
    }

    public class ActionBarDrawerToggle : DrawerLayout.IDrawerListener
    {
        /// <summary>
        /// The toolbar's navigation button opens the drawer.
        /// </summary>
        public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            // Each click opens the drawer and the description ids are ignored, whereas Android's
            // toggle closes the drawer when it is already open.
            toolbar.NavigationClick += (sender, e) => drawerLayout.OpenDrawer(GravityCompat.Start);
        }

        /// <summary>
        /// Android updates the toolbar's drawer indicator here; this stub does nothing.
        /// </summary>
        public void SyncState()
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class NavigationView : FrameLayout
    {
        private IOnNavigationItemSelectedListener _listener;

        public NavigationView(Context context) : base(context)
        {
        }

        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }

        public IMenu Menu { get; } = new Menu();

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => _listener = listener;

        /// <summary>
        /// The user taps the drawer item with that id.
        /// </summary>
        public bool SelectItem(int id) => _listener?.OnNavigationItemSelected(Menu.FindItem(id)) ?? false;

        internal override void ReadAttributes(XElement element)
        {
            base.ReadAttributes(element);
            var menu = AppResources.Reference(element, "menu", "Menu");
            if (menu != -1)
            {
                new MenuInflater().Inflate(menu, Menu);
            }
        }
    }
}
