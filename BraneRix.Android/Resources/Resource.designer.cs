// Written by hand to match the files under Resources/, as Xamarin's build would generate it.
namespace BraneRix.Android
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ar_decoration = 0x7f070000;
        }

        public partial class Id
        {
            public const int ContentFrame = 0x7f080000;
            public const int activity_indicator = 0x7f080001;
            public const int contact_text = 0x7f080002;
            public const int decoration_image = 0x7f080003;
            public const int delete_all = 0x7f080004;
            public const int download_button = 0x7f080005;
            public const int drawer_layout = 0x7f080006;
            public const int home_text = 0x7f080007;
            public const int info = 0x7f080008;
            public const int info_label = 0x7f080009;
            public const int info_panel = 0x7f08000a;
            public const int nav_ar = 0x7f08000b;
            public const int nav_contact = 0x7f08000c;
            public const int nav_links = 0x7f08000d;
            public const int nav_view = 0x7f08000e;
            public const int skip_button = 0x7f08000f;
            public const int toolbar = 0x7f080010;
            public const int wikitude_container = 0x7f080011;
        }

        public partial class Layout
        {
            public const int fragment_ar = 0x7f0b0000;
            public const int fragment_contact = 0x7f0b0001;
            public const int fragment_home = 0x7f0b0002;
            public const int mainActivity = 0x7f0b0003;
        }

        public partial class Menu
        {
            public const int menu_ar = 0x7f0c0000;
            public const int navigation = 0x7f0c0001;
        }

        public partial class String
        {
            public const int app_name = 0x7f0f0000;
            public const int ar_info_text = 0x7f0f0001;
            public const int contact_text = 0x7f0f0002;
            public const int home_text = 0x7f0f0003;
            public const int home_title = 0x7f0f0004;
            public const int menu_delete_all = 0x7f0f0005;
            public const int menu_info = 0x7f0f0006;
            public const int navigation_ar = 0x7f0f0007;
            public const int navigation_contact = 0x7f0f0008;
            public const int navigation_drawer_close = 0x7f0f0009;
            public const int navigation_drawer_open = 0x7f0f000a;
            public const int navigation_links = 0x7f0f000b;
        }

        public partial class Style
        {
            public const int AppTheme = 0x7f100000;
        }
    }
}
