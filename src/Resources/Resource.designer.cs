// The resource ids a Xamarin.Android build generates from Resources/ (aapt); kept by hand here.
namespace TelnoBex.Droid
{
    public partial class Resource
    {
        public static class Drawable
        {
            public const int Icon = 0x7f020001;
            public const int brush = 0x7f020002;
            public const int deleteicon = 0x7f020003;
            public const int duplicateicon = 0x7f020004;
            public const int eyeopen = 0x7f020005;
            public const int hand_select_icon = 0x7f020006;
            public const int home_background = 0x7f020007;
            public const int horizontalReverse = 0x7f020008;
            public const int ic_design_delete = 0x7f020009;
            public const int ic_design_duplicate = 0x7f02000a;
            public const int ic_design_flip_h = 0x7f02000b;
            public const int ic_design_info = 0x7f02000c;
            public const int ic_design_pattern = 0x7f02000d;
            public const int ic_design_reverse_z = 0x7f02000e;
            public const int ic_design_rotate = 0x7f02000f;
            public const int ic_design_smaller_z = 0x7f020010;
            public const int ic_image_notavailable = 0x7f020011;
            public const int ic_menu = 0x7f020012;
            public const int icon = 0x7f020013;
            public const int iconmail = 0x7f020014;
            public const int icons63 = 0x7f020015;
            public const int infoicon = 0x7f020016;
            public const int label_normal1 = 0x7f020017;
            public const int label_normal2 = 0x7f020018;
            public const int landpanel = 0x7f020019;
            public const int line = 0x7f02001a;
            public const int lock31 = 0x7f02001b;
            public const int movie0320 = 0x7f02001c;
            public const int nav_ralradex = 0x7f02001d;
            public const int pdf0320 = 0x7f02001e;
            public const int pop_up2 = 0x7f02001f;
            public const int popover_down_arrow = 0x7f020020;
            public const int popover_left_arrow = 0x7f020021;
            public const int popover_right_arrow = 0x7f020022;
            public const int popover_up_arrow = 0x7f020023;
            public const int pull3 = 0x7f020024;
            public const int pull35 = 0x7f020025;
            public const int resizeicon = 0x7f020026;
            public const int rotateicon = 0x7f020027;
            public const int settings_icon = 0x7f020028;
            public const int stackresizeicon = 0x7f020029;
            public const int usepatternicon = 0x7f02002a;
            public const int zoom = 0x7f02002b;
        }
        public static class Layout
        {
            public const int Home = 0x7f030001;
            public const int InfoListItemSubtitleOnly = 0x7f030002;
            public const int _HttpImageExpandableListView = 0x7f030003;
            public const int _HttpImageGridView = 0x7f030004;
            public const int blank = 0x7f030005;
            public const int design_list_item = 0x7f030006;
            public const int http_category_group = 0x7f030007;
            public const int http_category_item = 0x7f030008;
            public const int http_image_cell = 0x7f030009;
            public const int main = 0x7f03000a;
            public const int popover_view_controller = 0x7f03000b;
            public const int presentation_list_item = 0x7f03000c;
            public const int product_list_group = 0x7f03000d;
            public const int product_list_item = 0x7f03000e;
        }
        public static class Mipmap
        {
            public const int Companion_Title_Gray = 0x7f040001;
            public const int Design_Title_Gray = 0x7f040002;
            public const int ic_xarrow = 0x7f040003;
            public const int ic_xarrowr = 0x7f040004;
        }
        public static class Color
        {
            public const int halfAlphaBlackHeader = 0x7f050001;
        }
        public static class Id
        {
            public const int ImageView_Type = 0x7f0a0001;
            public const int _HttpImageCancelButton = 0x7f0a0002;
            public const int _HttpImageEnixButton = 0x7f0a0003;
            public const int _HttpImageExitButton = 0x7f0a0004;
            public const int _HttpImageExpandableListView = 0x7f0a0005;
            public const int _HttpImageGridView = 0x7f0a0006;
            public const int _HttpImageSearchView = 0x7f0a0007;
            public const int _HttpImageTextView = 0x7f0a0008;
            public const int categoryname = 0x7f0a0009;
            public const int content = 0x7f0a000a;
            public const int content_frame = 0x7f0a000b;
            public const int content_view = 0x7f0a000c;
            public const int designthumb = 0x7f0a000d;
            public const int designtitle = 0x7f0a000e;
            public const int elv = 0x7f0a000f;
            public const int flowericon = 0x7f0a0010;
            public const int groupname = 0x7f0a0011;
            public const int header = 0x7f0a0012;
            public const int httpimage = 0x7f0a0013;
            public const int httpimagename = 0x7f0a0014;
            public const int path = 0x7f0a0015;
            public const int popover_arrow = 0x7f0a0016;
            public const int productbotanical = 0x7f0a0017;
            public const int productname = 0x7f0a0018;
            public const int subcategorycount = 0x7f0a0019;
            public const int subcategoryname = 0x7f0a001a;
            public const int action_1 = 0x7f0a001b;
            public const int action_account = 0x7f0a001c;
            public const int action_help = 0x7f0a001d;
            public const int action_gallery = 0x7f0a001e;
            public const int action_library = 0x7f0a001f;
            public const int action_photo = 0x7f0a0020;
            public const int action_rotate = 0x7f0a0021;
            public const int action_zoom = 0x7f0a0022;
            public const int action_design_lock = 0x7f0a0023;
            public const int action_lock = 0x7f0a0024;
            public const int action_hide = 0x7f0a0025;
            public const int action_select = 0x7f0a0026;
            public const int action_tools = 0x7f0a0027;
            public const int action_before = 0x7f0a0028;
            public const int action_save = 0x7f0a0029;
            public const int action_send = 0x7f0a002a;
            public const int action_share = 0x7f0a002b;
            public const int action_settings = 0x7f0a002c;
            public const int action_back = 0x7f0a002d;
            public const int action_undo_point = 0x7f0a002e;
            public const int action_cancel_pattern = 0x7f0a002f;
            public const int action_delete = 0x7f0a0030;
            public const int action_dropbox = 0x7f0a0031;
        }
        public static class Style
        {
            public const int Theme = 0x7f0b0001;
            public const int Theme_Splash = 0x7f0b0002;
            public const int DialogTheme = 0x7f0b0003;
            public const int FullHeightDialog = 0x7f0b0004;
            public const int ImageDialog = 0x7f0b0005;
            public const int PopoverThemeStyle = 0x7f0b0006;
        }
    }
}

namespace ProPresenter
{
    public partial class Resource
    {
        public static class Drawable
        {
            public const int line = TelnoBex.Droid.Resource.Drawable.line;
            public const int popover_down_arrow = TelnoBex.Droid.Resource.Drawable.popover_down_arrow;
            public const int popover_left_arrow = TelnoBex.Droid.Resource.Drawable.popover_left_arrow;
            public const int popover_right_arrow = TelnoBex.Droid.Resource.Drawable.popover_right_arrow;
            public const int popover_up_arrow = TelnoBex.Droid.Resource.Drawable.popover_up_arrow;
        }
        public static class Id
        {
            public const int content = TelnoBex.Droid.Resource.Id.content;
            public const int content_view = TelnoBex.Droid.Resource.Id.content_view;
            public const int popover_arrow = TelnoBex.Droid.Resource.Id.popover_arrow;
        }
        public static class Style
        {
            public const int PopoverThemeStyle = TelnoBex.Droid.Resource.Style.PopoverThemeStyle;
        }
    }
}
