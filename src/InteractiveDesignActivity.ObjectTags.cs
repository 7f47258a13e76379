using Android.Views;
using Android.Widget;
using MonoCross.Droid;
using ProPresenter;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        public partial class LayerImageView : ImageView
        {
            // The selected marks (bSelected) of the objects on the layer view, the handle aside:
            // UnCheckObjectTags clears them all when the selection is dropped, UpdateObjectTags
            // leaves only the newly selected object marked.
            void UnCheckObjectTags()
            {
                MarkObjects(null);
            }

            void UpdateObjectTags()
            {
                MarkObjects(_ida.selectedView);
            }

            void MarkObjects(LayerImageView selected)
            {
                View layer = ((ViewGroup)_ida.View).GetChildAt(0);
                if (layer == null || layer.GetType() != typeof(LayerRelativeView))
                    return;
                for (int i = 1; i < ((LayerRelativeView)layer).ChildCount; i++)
                {
                    LayerImageView v = ((LayerRelativeView)layer).GetChildAt(i) as LayerImageView;
                    if (v == null || v == _ida.handleView || v.bSelected == (v == selected))
                        continue;
                    v.bSelected = v == selected;
                    v.Invalidate();
                }
            }
        }
    }
}
