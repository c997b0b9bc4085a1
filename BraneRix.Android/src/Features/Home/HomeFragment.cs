using Android.OS;
using Android.Views;
using Fragment = Android.Support.V4.App.Fragment;

namespace BraneRix.Android.Features.Home
{
    /// <summary>
    /// The start screen with its welcome text.
    /// </summary>
    public class HomeFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_home, container, false);
        }
    }
}
