/*
 * Builds and shows a vertical popup toolbar of icon buttons that act on the current layered
 * design, plus a rotation slider in its own popup. ShowObjectInfoMenu either re-shows the popup
 * already held in _ida.pop, or builds a new one: ImageElements go into a Section under a
 * RootElement, and a DialogAdapter renders that tree into a ListView. Every button except the info
 * button shows a toast through the shared static _t. It then passes an ActionType code to
 * OnContextItemClick, but only if _ida.View is an HVScrollView whose first child is a
 * LayerRelativeView. The SeekBar in _ida.seek writes its progress as the angle of
 * _ida.selectedView, so _ida carries all the shared popup, slider and selection state.
 */
using System;
using Android.App;
using Android.Content;
using Android.Dialog;
using Android.Views;
using Android.Widget;
using MonoCross.Droid;
using ProLandscapeHome;
using ProPresenter;
using ActionType = ProLandscapeHome.ActionType;
using ListView = Android.Widget.ListView;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity: MXFragmentView<InteractiveDesign>
    {
        public partial class LayerImageView: ImageView
        {
            /// <summary>
            /// Has two paths. If a popup with content and an anchor view already exists, it only
            /// resizes and re-shows it. Otherwise it disposes any half-built popup, builds the
            /// button list and popup from scratch, and creates the slider and its popup if they are
            /// missing. Sizes come from the screen height, so calling it again after a height
            /// change resizes the reused popup through Update.
            /// </summary>
            void ShowObjectInfoMenu()
            {
                // The whole body sits in a try with an empty catch, so any exception while
                // measuring or building just leaves the menu unshown, with no message to the user.
                try
                {
                    // All sizes below come from this height, so a zero height gives zero-sized
                    // buttons and popups.
                    int viewHeight = MainActivity.nViewHeight;
                    // Vertical offset of the popup from the top of the window. It starts at 0 and
                    // ends up as status bar height plus bar height.
                    int nY = 0;
                    
                    // GetIdentifier returns 0 when no such resource exists, so then the status bar
                    // adds nothing to the offset.
                    int resourceId = this.Resources.GetIdentifier("status_bar_height", "dimen", "android");
                    if (resourceId > 0)
                    {
                        nY = this.Resources.GetDimensionPixelSize(resourceId);
                    }
                    
                    // The popup's top edge sits just below the status bar and the legacy bar. For
                    // example, a 72 px status bar and a 168 px bar give nY = 240.
                    nY = (((View)MainActivity._legacybar).Height) + nY;
                    // Each button is one twelfth of the view height and square, with a 1/16
                    // margin. For example, viewHeight 1920 gives 160 px buttons, a margin of 10
                    // (160 * 0.0625), and a popup width nSizeY of 170.
                    int previewImageHeightSize = (int)(viewHeight / 12f);
                    int nMargin = (int)(previewImageHeightSize * 0.0625f);
                    int nSizeY = previewImageHeightSize + nMargin;
                    
                    // Reuse path: all three must exist, because Update and ShowAtLocation need
                    // both the content and the anchor view. If any is missing, the popup is
                    // rebuilt.
                    if (_ida.pop != null && _ida.pop.ContentView != null && _ida.View != null)
                    {
                        // Arguments are x, y, width and height. The height is the view height
                        // minus the ad strip, so 1920 with a 150 px ad gives 1770, and the final
                        // false means no forced update.
                        _ida.pop.Update(0, nY, nSizeY, viewHeight - ProPresenter.App.nAdViewHeight, false);
                        // NoGravity makes (0, nY) an offset from the window's top-left corner, so
                        // the toolbar hugs the left edge below the bars.
                        _ida.pop.ShowAtLocation(_ida.View, GravityFlags.NoGravity, 0, nY);
                    }
                    else
                    {
                        // create new
                        if (_ida.pop != null)
                        {
                            // This popup lacked content or an anchor, so it is dismissed, disposed
                            // and cleared. That leaves _ida.pop null, so the creation step below
                            // always builds a fresh one.
                            _ida.pop.Dismiss();
                            _ida.pop.Dispose();
                            _ida.pop = null;
                        }
                        
                        // One section holds all eight buttons. The order they are added in later,
                        // not the order built here, sets their order in the list.
                        Section section = new Section();
                        
                        var img1 = new ImageView(_context);
                        img1.SetImageResource(Resource.Drawable.resizeicon);
                        // Each ImageElement is a square of previewImageHeightSize on both sides,
                        // and the final argument is passed as null.
                        var objBringFront = new ImageElement(img1, previewImageHeightSize, previewImageHeightSize, null);
                        // Every action handler follows the same steps. It cancels the previous
                        // toast so rapid taps do not queue messages, shows its own toast, then
                        // finds the design surface and forwards an action code.
                        objBringFront.Click += (s, e) =>{
                            try
                            {
                                // _t is static on InteractiveDesignActivity, so one toast is
                                // shared by every button in this menu.
                                if (InteractiveDesignActivity._t != null)
                                    InteractiveDesignActivity._t.Cancel();
                                
                                InteractiveDesignActivity._t = Toast.MakeText(_context, "Move Object Forward", ToastLength.Short);
                                InteractiveDesignActivity._t.Show();

                                if (_ida != null && _ida.View != null)
                                {
                                    // Exact type comparison: a subclass of HVScrollView or
                                    // LayerRelativeView would not match, and the action would
                                    // silently do nothing.
                                    if (_ida.View.GetType() == typeof(HVScrollView))
                                    {
                                        if (((HVScrollView)_ida.View).ChildCount > 0)
                                        {
                                            // Only the first child of the scroll view is treated
                                            // as the layer container. Other children are ignored.
                                            View childAtView = ((HVScrollView)_ida.View).GetChildAt(0);
                                            if (childAtView != null)
                                            {
                                                if (childAtView.GetType() == typeof(LayerRelativeView))
                                                {
                                                    // The enum is cast to int because OnContextItemClick
                                                    // takes the action as an integer code. The target
                                                    // object is decided there, not here.
                                                    OnContextItemClick((LayerRelativeView)childAtView, (int)ActionType.MoveForward);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        };
                        
                        var img2 = new ImageView(_context);
                        img2.SetImageResource(Resource.Drawable.stackresizeicon);
                        var objBringBack = new ImageElement(img2, previewImageHeightSize, previewImageHeightSize, null);
                        // Same steps as the forward button, with ActionType.MoveBackward.
                        objBringBack.Click += (s, e) =>{
                            try
                            {
                                if (InteractiveDesignActivity._t != null)
                                    InteractiveDesignActivity._t.Cancel();
                                
                                InteractiveDesignActivity._t = Toast.MakeText(_context, "Move Object Backward", ToastLength.Short);
                                InteractiveDesignActivity._t.Show();

                                if (_ida != null && _ida.View != null)
                                {
                                    if (_ida.View.GetType() == typeof(HVScrollView))
                                    {
                                        if (((HVScrollView)_ida.View).ChildCount > 0)
                                        {
                                            View childAtView = ((HVScrollView)_ida.View).GetChildAt(0);
                                            if (childAtView != null)
                                            {
                                                if (childAtView.GetType() == typeof(LayerRelativeView))
                                                {
                                                    OnContextItemClick((LayerRelativeView)childAtView, (int)ActionType.MoveBackward);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        };
                        
                        var img3 = new ImageView(_context);
                        img3.SetImageResource(Resource.Drawable.duplicateicon);
                        var objDuplicate = new ImageElement(img3, previewImageHeightSize, previewImageHeightSize, null);
                        // Same steps, asking OnContextItemClick to duplicate via
                        // ActionType.Duplicate.
                        objDuplicate.Click += (s, e) =>{
                            try
                            {
                                if (InteractiveDesignActivity._t != null)
                                    InteractiveDesignActivity._t.Cancel();
                                
                                InteractiveDesignActivity._t = Toast.MakeText(_context, "Duplicate Object", ToastLength.Short);
                                InteractiveDesignActivity._t.Show();

                                if (_ida != null && _ida.View != null)
                                {
                                    if (_ida.View.GetType() == typeof(HVScrollView))
                                    {
                                        if (((HVScrollView)_ida.View).ChildCount > 0)
                                        {
                                            View childAtView = ((HVScrollView)_ida.View).GetChildAt(0);
                                            if (childAtView != null)
                                            {
                                                if (childAtView.GetType() == typeof(LayerRelativeView))
                                                {
                                                    OnContextItemClick((LayerRelativeView)childAtView, (int)ActionType.Duplicate);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        };
                        
                        var img4 = new ImageView(_context);
                        img4.SetImageResource(Resource.Drawable.usepatternicon);
                        var objUsePattern = new ImageElement(img4, previewImageHeightSize, previewImageHeightSize, null);
                        
                        // get the current layerview to use as pattern
                        objUsePattern.Click += (s, e) =>{
                            // Same steps, sending ActionType.UsePattern so the current layer view
                            // is used as the pattern.
                            try
                            {
                                if (InteractiveDesignActivity._t != null)
                                    InteractiveDesignActivity._t.Cancel();
                                
                                InteractiveDesignActivity._t = Toast.MakeText(_context, "Use Object as Pattern", ToastLength.Short);
                                InteractiveDesignActivity._t.Show();

                                if (_ida != null && _ida.View != null)
                                {
                                    if (_ida.View.GetType() == typeof(HVScrollView))
                                    {
                                        if (((HVScrollView)_ida.View).ChildCount > 0)
                                        {
                                            View childAtView = ((HVScrollView)_ida.View).GetChildAt(0);
                                            if (childAtView != null)
                                            {
                                                if (childAtView.GetType() == typeof(LayerRelativeView))
                                                {
                                                    OnContextItemClick((LayerRelativeView)childAtView, (int)ActionType.UsePattern);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        };
                        
                        var img5 = new ImageView(_context);
                        img5.SetImageResource(Resource.Drawable.deleteicon);
                        var objDelete = new ImageElement(img5, previewImageHeightSize, previewImageHeightSize, null);
                        // Same steps with ActionType.Delete. Nothing here asks the user to confirm
                        // before the delete code is sent.
                        objDelete.Click += (s, e) =>{
                            try
                            {
                                if (InteractiveDesignActivity._t != null)
                                    InteractiveDesignActivity._t.Cancel();
                                
                                InteractiveDesignActivity._t = Toast.MakeText(_context, "Delete Ojbect", ToastLength.Short);
                                InteractiveDesignActivity._t.Show();

                                if (_ida != null && _ida.View != null)
                                {
                                    if (_ida.View.GetType() == typeof(HVScrollView))
                                    {
                                        if (((HVScrollView)_ida.View).ChildCount > 0)
                                        {
                                            View childAtView = ((HVScrollView)_ida.View).GetChildAt(0);
                                            if (childAtView != null)
                                            {
                                                if (childAtView.GetType() == typeof(LayerRelativeView))
                                                {
                                                    OnContextItemClick((LayerRelativeView)childAtView, (int)ActionType.Delete);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        };
                        
                        var img6 = new ImageView(_context);
                        img6.SetImageResource(Resource.Drawable.infoicon);
                        var objInfo = new ImageElement(img6, previewImageHeightSize, previewImageHeightSize, null);
                        // The info button differs from the others. Its toast does not go through
                        // _t, so it is never cancelled by the other buttons, and it has no
                        // try/catch around ShowObjectInfoDialog.
                        objInfo.Click += (s, e) =>{
                            Toast.MakeText(_context, "Object Information", ToastLength.Short).Show();
                            
                            this.ShowObjectInfoDialog();
                        };
                        
                        var img7 = new ImageView(_context);
                        img7.SetImageResource(Resource.Drawable.horizontalReverse);
                        var objHorzFlip = new ImageElement(img7, previewImageHeightSize, previewImageHeightSize, null);
                        // Same steps with ActionType.HorizontalFlip.
                        objHorzFlip.Click += (s, e) =>{
                            try
                            {
                                if (InteractiveDesignActivity._t != null)
                                    InteractiveDesignActivity._t.Cancel();
                                
                                InteractiveDesignActivity._t = Toast.MakeText(_context, "Flip Object Horizontally", ToastLength.Short);
                                InteractiveDesignActivity._t.Show();

                                if (_ida != null && _ida.View != null)
                                {
                                    if (_ida.View.GetType() == typeof(HVScrollView))
                                    {
                                        if (((HVScrollView)_ida.View).ChildCount > 0)
                                        {
                                            View childAtView = ((HVScrollView)_ida.View).GetChildAt(0);
                                            if (childAtView != null)
                                            {
                                                if (childAtView.GetType() == typeof(LayerRelativeView))
                                                {
                                                    OnContextItemClick((LayerRelativeView)childAtView, (int)ActionType.HorizontalFlip);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        };
                        
                        var img8 = new ImageView(_context);
                        img8.SetImageResource(Resource.Drawable.rotateicon);
                        var objRotation = new ImageElement(img8, previewImageHeightSize, previewImageHeightSize, null);
                        // Same steps with ActionType.Rotate. The rotation angle itself is applied
                        // by the slider's ProgressChanged handler further down.
                        objRotation.Click += (sender, e) =>{
                            try
                            {
                                if (InteractiveDesignActivity._t != null)
                                    InteractiveDesignActivity._t.Cancel();
                                
                                InteractiveDesignActivity._t = Toast.MakeText(_context, "Rotate Object", ToastLength.Short);
                                InteractiveDesignActivity._t.Show();

                                if (_ida != null && _ida.View != null)
                                {
                                    if (_ida.View.GetType() == typeof(HVScrollView))
                                    {
                                        if (((HVScrollView)_ida.View).ChildCount > 0)
                                        {
                                            View childAtView = ((HVScrollView)_ida.View).GetChildAt(0);
                                            if (childAtView != null)
                                            {
                                                if (childAtView.GetType() == typeof(LayerRelativeView))
                                                {
                                                    OnContextItemClick((LayerRelativeView)childAtView, (int)ActionType.Rotate);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        };
                        
                        // Display order top to bottom: forward, backward, duplicate, flip,
                        // pattern, delete, info, rotate. This differs from the order the elements
                        // were built in.
                        section.Add(objBringFront);
                        section.Add(objBringBack);
                        section.Add(objDuplicate);
                        section.Add(objHorzFlip);
                        section.Add(objUsePattern);
                        section.Add(objDelete);
                        section.Add(objInfo);
                        section.Add(objRotation);
                        
                        // The root caption is an empty string, and the root holds this single
                        // section.
                        RootElement rootElement = new RootElement("");
                        rootElement.Add(section);
                        
                        // DialogAdapter turns the element tree into list rows, each showing one
                        // ImageElement.
                        DialogAdapter da = new DialogAdapter(_context, rootElement);
                        
                        ListView list = new ListView(_context) { Adapter = da };

                        // Focusable and ItemsCanFocus let the element views inside the rows
                        // receive focus and clicks, not only the list rows themselves.
                        list.Focusable = true;
                        list.ItemsCanFocus = true;

                        list.Adapter = da;
                        
                        // Alpha 225 of 255 gives a light grey that is slightly see-through over
                        // the design.
                        list.SetBackgroundColor(Android.Graphics.Color.Argb(225, 225, 225, 225));

                        // Always true on this path, because _ida.pop was either null already or
                        // cleared above.
                        if (_ida.pop == null)
                        {
                            // The width matches one button plus margin (nSizeY), and the height
                            // runs from below the bars down to the ad strip, the same values the
                            // reuse path passes to Update.
                            _ida.pop = new PopupWindow(list, nSizeY, viewHeight - ProPresenter.App.nAdViewHeight);

                            // Not focusable and not outside-touchable, so the popup does not take
                            // focus from the window beneath it. SplitTouchEnabled lets one finger
                            // touch the toolbar while another touches the design.
                            _ida.pop.OutsideTouchable = false;
                            _ida.pop.SplitTouchEnabled = true;
                            _ida.pop.Touchable = true;
                            _ida.pop.Focusable = false;
                        }

                        // Shown at the same (0, nY) spot the reuse path uses. If _ida.View is
                        // null, the popup is built but not shown.
                        if (_ida.pop != null && _ida.View != null)
                            _ida.pop.ShowAtLocation(_ida.View, GravityFlags.NoGravity, 0, nY);
                        
                        // The slider is created only once and kept in _ida.seek for later calls,
                        // along with all its handlers. Later calls skip this block.
                        if (_ida.seek == null)
                        {
                            _ida.seek = new SeekBar(_context);
                            // Same formula as the button size. With viewHeight 1920, nbarSizeY =
                            // 160, nbarMargin = 10, nbarTotalSizeY = 170 and nbarX = 180, just
                            // right of the toolbar.
                            int nbarSizeY = (int)(viewHeight / 12f);
                            int nbarMargin = (int)(nbarSizeY * 0.0625f);
                            int nbarTotalSizeY = nbarSizeY + nbarMargin;
                            int nbarX = nbarTotalSizeY + nbarMargin;
                            
                            // The bar is seven button heights wide and one high. With the numbers
                            // above it is 1120 by 160, placed at x 180 and y 1120.
                            _ida.seek.SetMinimumWidth(nbarSizeY * 7);
                            _ida.seek.SetMinimumHeight(nbarSizeY);
                            // Layout, SetX/SetY and Left/Top all set the same position, from nbarX
                            // across seven bar heights and from row 7 to row 8.
                            _ida.seek.Layout(nbarX, nbarSizeY * 7, nbarX + nbarSizeY * 7, nbarSizeY * 8);
                            _ida.seek.SetX(nbarX);
                            _ida.seek.SetY(nbarSizeY * 7);
                            _ida.seek.Left = nbarX;
                            _ida.seek.Top = nbarSizeY * 7;
                            // Max 360 makes progress map straight to degrees. Both 0 and 360 leave
                            // the object visually unrotated.
                            _ida.seek.Max = 360;
                            // Starts hidden. Nothing in this method makes it visible.
                            _ida.seek.Visibility = Android.Views.ViewStates.Gone;
                            _ida.seek.SetBackgroundColor(Android.Graphics.Color.Argb(225, 225, 225, 225));

                            // Records the selected view's size when a drag starts. In this method
                            // the values are only written to the console. _ida.selectedView is
                            // read here without a null check.
                            _ida.seek.StartTrackingTouch += (sender, e) =>
                            {
                                _ida.seekW = _ida.selectedView.Width;
                                _ida.seekH = _ida.selectedView.Height;
                                Console.WriteLine("track seek width = {0}", _ida.seekW);
                                Console.WriteLine("track seek height = {0}", _ida.seekH);
                            };

                            // On release, a tip about rotation and sizing is shown only while the
                            // TipRotation setting is on, anchored to the design view's context.
                            _ida.seek.StopTrackingTouch += (sender, e) =>
                            {
                                if (ProPresenter.App.Settings.TipRotation)
                                {
                                    string title = "Rotate Object";

                                    string message = "Rotating turns off object sizing.";
                                    message += System.Environment.NewLine;

                                    message += "Size the object first before rotating.";
                                    message += System.Environment.NewLine;
                                    message += "To size a rotated object, slide the\nrotation control to 0 or 360\nto reset the object to no rotation.";
                                    message += System.Environment.NewLine;
                                    message += "Then select rotate again after sizing.";
                                    message += System.Environment.NewLine;
                                    message += "The slider all the way to left or right\nresets the object without rotation.";

                                    // ToolType.Rotate is passed as an int so the tip is tied to
                                    // the rotate tool.
                                    ProPresenter.App.ShowTipMessage(title, message, _ida.View.Context, (int)ProPresenter.App.ToolType.Rotate);
                                }
                            };

                            // Fires on every progress change during a drag, applying the angle
                            // live. It does nothing unless the same HVScrollView /
                            // LayerRelativeView structure the buttons check is present.
                            _ida.seek.ProgressChanged += (sender, e) =>{
                                if (_ida != null && _ida.View != null)
                                {
                                    if (_ida.View.GetType() == typeof(HVScrollView)) {
                                        if (((HVScrollView)_ida.View).ChildCount > 0)
                                        {
                                            View childAtView = ((HVScrollView)_ida.View).GetChildAt(0);
                                            if (childAtView != null)
                                            {
                                                if (childAtView.GetType() == typeof(LayerRelativeView))
                                                {
                                                    // With no selected object, the slider moves but no
                                                    // angle is stored. The container is still redrawn
                                                    // below.
                                                    if (_ida.selectedView != null)
                                                    {
                                                        // The angle is stored in the item's data first and
                                                        // then copied to the view's Rotation, so data and
                                                        // view stay the same. For example, progress 90 gives
                                                        // dItem.Angle 90 and Rotation 90 degrees.
                                                        _ida.selectedView.dItem.Angle = _ida.seek.Progress;
                                                        _ida.selectedView.Rotation = _ida.selectedView.dItem.Angle;
                                                        _ida.selectedView.Invalidate();
                                                        // The handle overlay is redrawn as well so it
                                                        // follows the rotated object. This is skipped if no
                                                        // handle exists.
                                                        if (_ida.handleView != null)
                                                        {
                                                            _ida.handleView.Invalidate();
                                                        }
                                                        
                                                        Console.WriteLine("selected GetX = {0}", _ida.selectedView.GetX());
                                                        Console.WriteLine("selected GetY = {0}", _ida.selectedView.GetY());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The whole design view is redrawn after every change, whether
                                    // or not an object was rotated.
                                    _ida.View.Invalidate();
                                }
                            };
                            
                            // The slider popup is sized seven buttons wide and one high, matching
                            // the bar's minimum size. It is created here but not shown by this
                            // method.
                            _ida.popseek = new PopupWindow(_ida.seek, previewImageHeightSize * 7, previewImageHeightSize);

                            // Same touch and focus settings as the toolbar popup, so the design
                            // stays usable while the slider popup is up.
                            _ida.popseek.OutsideTouchable = false;
                            _ida.popseek.SplitTouchEnabled = true;
                            _ida.popseek.Touchable = true;
                            _ida.popseek.Focusable = false;
                        }

                        // Covers the case where the slider already exists from an earlier call but
                        // its popup is null. The same settings are rebuilt around the existing
                        // SeekBar.
                        if (_ida.popseek == null)
                        {
                            _ida.popseek = new PopupWindow(_ida.seek, previewImageHeightSize * 7, previewImageHeightSize);

                            _ida.popseek.OutsideTouchable = false;
                            _ida.popseek.SplitTouchEnabled = true;
                            _ida.popseek.Touchable = true;
                            _ida.popseek.Focusable = false;
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
