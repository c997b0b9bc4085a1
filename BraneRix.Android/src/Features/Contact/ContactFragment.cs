/*
 * Inflates the contact layout without attaching it to the container, so the fragment manager adds
 * it. The fragment keeps no state.
 */
using Android.OS;
using Android.Views;
using Fragment = Android.Support.V4.App.Fragment;

namespace BraneRix.Android.Features.Contact
{
    /// <summary>
    /// The contact screen with its text.
    /// </summary>
    public class ContactFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_contact, container, false);
        }
    }
}
