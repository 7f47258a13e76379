/*
 * Callbacks that a Popover fires around showing and dismissing itself. Each callback receives the
 * popover whose state is changing.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace TelnoBex.Droid
{
    public interface IPopoverListener {
            void PopoverWillShow(Popover view);
            void PopoverDidShow(Popover view);
            void PopoverWillDismiss(Popover view);
            void PopoverDidDismiss(Popover view);
        }
}
