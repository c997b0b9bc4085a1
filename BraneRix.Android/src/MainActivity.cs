/*
 * Hosts the app's single screen, a toolbar with a navigation drawer whose entries either swap
 * fragments into the content frame or open a web page through another app. OnCreate registers a
 * logger with the service locator, sets up the AR file store and backend, and then shows the home
 * fragment. Every fragment swap goes through LoadFragmentByTag, which records the current fragment
 * and calls GenerateIconsTop. That call hands the toolbar's info and delete items to an AR
 * fragment, or hides them for any other fragment. Toolbar taps on those items reach the current
 * fragment only when it is an ArFragment.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Zalvomex.Common;
using BraneRix.Android.Features;
using BraneRix.Android.Features.Ar;
using BraneRix.Android.Platform;
using BraneRix.SharedWikitube;
using Unity;
using Unity.Lifetime;
using Fragment = Android.Support.V4.App.Fragment;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace BraneRix.Android
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity :
        AppCompatActivity,
        NavigationView.IOnNavigationItemSelectedListener
    {
        private DrawerLayout _drawerLayout;
        /// <summary>
        /// Item id of the last drawer choice; 0 means nothing has been chosen yet, and the repeat
        /// check relies on that.
        /// </summary>
        private int _selectedNavItem;
        /// <summary>
        /// Delay in milliseconds before a fragment swap, so the drawer can finish closing first.
        /// </summary>
        private const int DrawerDelay = 300;
        /// <summary>
        /// Set in OnCreateOptionsMenu; while it is null, GenerateIconsTop returns without touching
        /// any items.
        /// </summary>
        private IMenu _menuReference;
        /// <summary>
        /// Starts as a plain Fragment, so the as-casts in OnOptionsItemSelected yield null until an
        /// ArFragment is shown.
        /// </summary>
        private Fragment _currentFragment = new Fragment();

        public bool OnNavigationItemSelected(IMenuItem item)
        {
            // Choosing the item that is already selected only closes the drawer and does not
            // reload its fragment. The id is stored before the switch, so the link entry also
            // counts as selected, and tapping it twice in a row only closes the drawer.
            if (_selectedNavItem > 0 &&
                _selectedNavItem == item.ItemId)
            {
                _drawerLayout.CloseDrawer(GravityCompat.Start);
                return true;
            }

            _selectedNavItem = item.ItemId;
            var handler = new Handler();

            switch (_selectedNavItem)
            {
                case Resource.Id.nav_ar:
                    // The load is posted rather than run inline, so CloseDrawer below runs before
                    // the fragment changes.
                    handler.PostDelayed(() =>
                    {
                        LoadFragmentByTag(FragmentsEnum.AR);
                    }, DrawerDelay);

                    break;
                case Resource.Id.nav_links:
                {
                    // Hands the URI to whichever app handles ActionView; the shown fragment stays
                    // as it is.
                    var uri = Uri.Parse("https://www.stories.example/");
                    var intent = new Intent(Intent.ActionView, uri);

                    StartActivity(intent);

                    // ReSharper disable once RedundantJumpStatement
                    break;
                }
                case Resource.Id.nav_contact:
                    handler.PostDelayed(() =>
                    {
                        LoadFragmentByTag(FragmentsEnum.Contact);
                    }, DrawerDelay);

                    break;
            }

            _drawerLayout.CloseDrawer(GravityCompat.Start);

            return true;
        }

        private void LoadFragmentByTag(FragmentsEnum tag, bool skipUpdate =  false)
        {
            // A fragment found under the enum name is reused, and only a newly built one sets the
            // title. A tag that matches no case leaves fragment null.
            var fragment = SupportFragmentManager.FindFragmentByTag(tag.ToString());

            if (fragment == null)
            {
                switch (tag)
                {
                    case FragmentsEnum.Home:
                        Title = GetString(Resource.String.home_title);
                        fragment = new Features.Home.HomeFragment();

                        break;

                    case FragmentsEnum.AR:
                        Title = GetString(Resource.String.navigation_ar);
                        // skipUpdate only reaches a newly built ArFragment; a fragment found by
                        // tag ignores it.
                        fragment = new ArFragment(skipUpdate);

                        break;

                    case FragmentsEnum.Contact:

                        Title = GetString(Resource.String.navigation_contact);
                        fragment = new Features.Contact.ContactFragment();

                        break;
                }
            }

            _currentFragment = fragment;

            // Must run after _currentFragment is assigned, so the menu items go to the fragment
            // about to be shown.
            GenerateIconsTop();

            SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.ContentFrame, fragment)
                .Commit();
        }

        private void GenerateIconsTop()
        {
            if (_menuReference == null)
            {
                return;
            }
            var itemDelete = _menuReference.FindItem(Resource.Id.delete_all);
            var itemInfo = _menuReference.FindItem(Resource.Id.info);

            // An ArFragment receives both items and decides their visibility itself; for any other
            // fragment both are hidden here.
            if (_currentFragment is ArFragment arFragment)
            {
                arFragment.DeleteFilesItem = itemDelete;
                arFragment.InfoItem = itemInfo;
            }
            else
            {
                itemDelete.SetVisible(false);
                itemInfo.SetVisible(false);
            }
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Returns true even when the current fragment is not an ArFragment, so the tap is
                // consumed either way.
                case Resource.Id.info:

                    (_currentFragment as ArFragment)?.HandleInfoButton();

                    return true;
                case Resource.Id.delete_all:

                    (_currentFragment as ArFragment)?.HandleDeleteAllFilesButton();

                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Stored before inflating; menu_ar supplies the delete_all and info items that
            // GenerateIconsTop looks up. If the menu is created after the first fragment load,
            // those items keep their inflated visibility until the next load.
            _menuReference = menu;
            MenuInflater.Inflate(Resource.Menu.menu_ar, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.mainActivity);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            // The toggle links the toolbar's navigation icon to the drawer, and SyncState matches
            // the icon to the drawer's current open or closed state.
            var drawerToggle = new ActionBarDrawerToggle(this, _drawerLayout, toolbar,
                Resource.String.navigation_drawer_open,
                Resource.String.navigation_drawer_close);

            _drawerLayout.AddDrawerListener(drawerToggle);
            drawerToggle.SyncState();

            var navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            navigationView.SetNavigationItemSelectedListener(this);

            // The logger and AR configuration are set up before the first fragment is loaded.
            InitializeIoC();
            InitAr();

            LoadFragmentByTag(FragmentsEnum.Home);
        }


        public override void OnBackPressed()
        {
            // Back closes an open drawer first and only otherwise falls through to the default
            // behaviour.
            if (_drawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                _drawerLayout.CloseDrawer(GravityCompat.Start);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Reloads the AR screen through the same path as the drawer, so skipUpdate only takes
        /// effect when a new ArFragment is built.
        /// </summary>
        public void ForcedReloadArFeature(bool skipUpdate)
        {
            LoadFragmentByTag(FragmentsEnum.AR, skipUpdate);
        }

        private  static void InitializeIoC()
        {
            // The container-controlled lifetime returns one shared LoggerForDroid instance for
            // every ILogger resolution from this container.
            ServiceLocator.Current.RegisterType<Zalvomex.Common.ILogger, LoggerForDroid>(new ContainerControlledLifetimeManager());
        }
        static void InitAr()
        {
            ArFileStore.Shared.DocumentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);


            // Host comes from the AR_BACKEND_HOST environment variable, with a fixed default when
            // it is unset.
            ArBackendCommunicator.Shared.Config = new ArBackendConfig
            {
                Host = System.Environment.GetEnvironmentVariable("AR_BACKEND_HOST") ?? "https://api.scaffolding.example/",
                AppId = 1
            };
        }
    }
}
