/*
 * Sizes a ListView to show all its rows at once, setting its height on each draw to the first
 * row's height plus one, times the item count.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace JalleTro.Droid.Widget
{
    [Register("JalleTro.Droid.Widget.CustomListView")]
    public class CustomListView : ListView
    {
        public CustomListView(Context context) : base(context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }
    
        public CustomListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            var itemHeight = (GetChildAt(0)?.Height ?? 0) + 1;
            var height = itemHeight * Count;

            // The height is only reassigned when it changes, because setting LayoutParameters
            // requests a new layout and draw, so an unconditional set would repeat every frame.
            // With 48-pixel rows and 5 items the height becomes 245.
            if (LayoutParameters.Height != height)
            {
                var layout = LayoutParameters;
                layout.Height = height;
                LayoutParameters = layout;
            }

            base.OnDraw(canvas);
        }
    }
}
