/*
 * Lets a layer image view respond to its context menu, draw its selection handles and handle
 * touches, using state shared on the owning activity (_ida). OnContextItemClick maps a menu
 * position to a layer action: reordering inside the LayerRelativeView, duplicating, entering
 * pattern mode, deleting after confirmation, flipping, or opening the rotation slider. Touching an
 * object selects it and places the shared handleView frame around it. Dragging that frame moves or
 * corner-resizes it, and the selected object follows, inset by DEFAULT_HANDLE_SIZE. OnDraw paints
 * the border and knobs only for the frame view. Two quick taps on the frame duplicate the object,
 * and most edits set _ida.bIsDirty and clear InteractiveDesignActivity.bDidSave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MonoCross;
using MonoCross.Droid;
using ProPlants;
using MonoCross.Utilities.Storage;
using ProFXControl;
using AndroidX.Core.Content;
using static Android.Icu.Text.Collator;
using Android.Text.Method;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using static Android.Icu.Util.LocaleData;
using AndroidX.Core.Widget;
using Fragment = Android.App.Fragment;
using Dialog = Android.App.Dialog;
using File = Java.IO.File;
using Trace = Android.Util.Log;
using Uri = Android.Net.Uri;
using AndroidX.Lifecycle;
using Android.Gms.Common.Apis;
using Android.Util;
using Android.Views.InputMethods;
using Xamarin.Essentials;
using AndroidX.Core.Graphics;
using Android.Hardware.Usb;
using static Android.Icu.Text.CaseMap;

using VideoCapture;
using Android.Media;
using Microsoft.AppCenter.Analytics;
using ActionType = ProLandscapeHome.ActionType;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<ProPresenter.InteractiveDesign>
    {
        public partial class LayerImageView : ImageView
        {
            /// <summary>
            /// Upper limit in milliseconds for the summed press times of the two taps that make a
            /// double tap; presses of 100 ms and 120 ms add up to 220 and qualify, while 140 ms and
            /// 130 ms add up to 270 and do not.
            /// </summary>
            static long MAX_DURATION = 250;

            /// <summary>
            /// Runs the action picked from the layer context menu; pos is compared with ActionType
            /// values, lrv must be the LayerRelativeView holding the layers, and nothing happens
            /// unless an object is selected. Every exception is swallowed, so a failing action
            /// leaves the layout as far as it got.
            /// </summary>
            public void OnContextItemClick(View lrv, int pos)
            {
                try
                {
                    // Child index of the selected view inside lrv; each action that needs it reads
                    // it again from the container.
                    int index = 1;
                    // The cast throws for any view that is not a LayerRelativeView, and the outer
                    // catch absorbs that, so such a call does nothing.
                    LayerRelativeView lrview = (LayerRelativeView)lrv;
                    if (lrview == null) return;
                    if (_ida == null) return;
                    if (_ida.selectedView == null) return;

                    // Any action other than Rotate first hides the rotation slider; the popup is
                    // shrunk to 1x1 rather than dismissed, so it stays showing. Rotate is excluded
                    // so it can toggle the slider itself further down.
                    if (_ida.seek != null && _ida.popseek !=  null && _ida.popseek.IsShowing && _ida.View != null && pos != (int)ActionType.Rotate)
                    {
                        _ida.seek.Visibility = ViewStates.Gone;
                        _ida.seek.ClearFocus();
                        _ida.popseek.ContentView.ClearFocus();
                        _ida.popseek.Update(0, 0, 1, 1, false);
                    }

                    switch (pos)
                    {
                        // Moves the selected object up the stacking order; an object already at
                        // the top child (ChildCount - 1) stays where it is.
                        case (int)ActionType.MoveForward:  // bring forward
                            try
                            {
                                if(lrview != null)
                                {
                                    index = lrview.IndexOfChild(_ida.selectedView);
                                    if (index < (lrview.ChildCount - 1))  // not already at top
                                    {
                                        // Default target is the next slot: with the view at 3,
                                        // detaching it drops the old child 4 to index 3, and
                                        // attaching at 4 puts the view just above it.
                                        int np = index + 1;
                                        // With SmartOrdering on and a non-pattern item, the target
                                        // becomes the first overlapping index after index, in list
                                        // order, so the object skips layers it does not touch. For
                                        // example, index 3 with overlaps [1, 5, 7] gives np 5;
                                        // after the detach the old child 5 sits at 4, so the view
                                        // lands directly above it. With no later overlap, np stays
                                        // index + 1.
                                        if (_ida.selectedView.dItem.IsPattern < 1 && ProPresenter.App.Settings.SmartOrdering)
                                        {
                                            List<int> nIntersected = _ida.GetOverlappingObjects(_ida.selectedView);
                                            if (nIntersected.Count > 0)
                                            {
                                                for (int nInt = 0; nInt < nIntersected.Count; nInt++)
                                                {
                                                    int nVal = nIntersected[nInt];
                                                    if (nVal > index)
                                                    {
                                                        np = nVal;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // The dirty flag is set before the layout changes, so even
                                        // a failed reorder counts as an edit.
                                        _ida.bIsDirty = true;
                                        InteractiveDesignActivity.bDidSave = false;

                                        // The view is removed and put back at the new index with
                                        // its own layout parameters, so its position and size
                                        // carry over.
                                        lrview.DetachView(index);
                                        lrview.AttachView(_ida.selectedView, np, _ida.selectedView.LayoutParameters);

                                        // Both the scroll view and, through the UI thread, the
                                        // layer container are invalidated so the new draw order is
                                        // painted.
                                        _ida.View.Invalidate();
                                        _ida.Activity.RunOnUiThread (()=>{lrview.Invalidate();});
                                    }
                                }

                            }
                            catch { }
                            break;
                        // Moves the selected object down one layer; index must be above 1, so
                        // child 0 is never displaced and an object at index 1 does not move.
                        case (int)ActionType.MoveBackward:  // send backward
                            try
                            {
                                if (lrview != null)
                                {
                                    index = lrview.IndexOfChild(_ida.selectedView);
                                    if (index > 1)  // don't replace bottom object
                                    {
                                        _ida.bIsDirty = true;
                                        InteractiveDesignActivity.bDidSave = false;

                                        int pb = index - 1;
                                        // With ObjectsToFront on, a non-pattern item may not go
                                        // below the last pattern layer. pb is raised to just above
                                        // GetLastPatternPosition, pulled back one if that is the
                                        // top slot, and the move is dropped when the result is
                                        // below 1. For example, index 5 with the last pattern at 4
                                        // and six children: pb 4 is raised to 5, which is the top
                                        // slot, so it falls back to 4.
                                        if (_ida.selectedView.dItem.IsPattern < 1 && ProPresenter.App.Settings.ObjectsToFront)  // if pattern is involved he cannot go behind the pattern
                                        {
                                            int pp = _ida.GetLastPatternPosition();
                                            if (pb <= pp) pb = pp + 1;
                                            if (pb == (lrview.ChildCount - 1)) pb--;
                                            if (pb < 1)
                                            {
                                                // Dropped move: the dirty flag is cleared again and
                                                // break leaves the switch before the layout is
                                                // touched.
                                                _ida.bIsDirty = false;
                                                InteractiveDesignActivity.bDidSave = false;
                                                break;
                                            }
                                        }

                                        // SmartOrdering runs after the pattern rule and, when it
                                        // finds a match, replaces pb. The overlap list is scanned
                                        // from its end and the last entry below index wins; index
                                        // 6 with overlaps [2, 4, 8] gives pb 4, and reattaching at
                                        // 4 places the view just under the old child 4.
                                        if (_ida.selectedView.dItem.IsPattern < 1 && ProPresenter.App.Settings.SmartOrdering)
                                        {
                                            List<int> nIntersected = _ida.GetOverlappingObjects(_ida.selectedView);
                                            if (nIntersected.Count > 0)
                                            {
                                                for (int nInt = nIntersected.Count; nInt > 0; nInt--)
                                                {
                                                    int nVal = nIntersected[nInt - 1];
                                                    if (nVal < index)
                                                    {
                                                        pb = nVal;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // Removing before reinserting keeps every child below
                                        // index in place, so pb refers to the same layer before
                                        // and after the detach.
                                        lrview.DetachView(index);
                                        lrview.AttachView(_ida.selectedView, pb, _ida.selectedView.LayoutParameters);

                                        _ida.View.Invalidate();
                                        _ida.Activity.RunOnUiThread(() => { lrview.Invalidate(); });
                                    }
                                }

                            }
                            catch { }
                            break;
                        // Duplication is left entirely to LayerRelativeView.DuplicateObject on the
                        // container.
                        case (int)ActionType.Duplicate: // duplicate
                            try 
                            {
                                if(lrview != null)
                                {
                                    lrview.DuplicateObject();
                                }
                            } 
                            catch { }
                            break;
                        // Locks the selected object and switches into pattern mode, in which
                        // OnTouchEvent hands touches straight to the base view instead of moving
                        // objects.
                        case (int)ActionType.UsePattern:  // use as pattern
                            try 
                            {
                                if (_ida.selectedView != null)
                                {
                                    // pattern tip
                                    if (ProPresenter.App.Settings.TipUseAsPattern)
                                    {
                                        string title = "Use As Pattern";
                                        string msg = "Tap the starting point.";
                                        msg += System.Environment.NewLine;
                                        msg += "Tap new points for straight lines.";
                                        msg += System.Environment.NewLine;
                                        msg += "Drag to create curved areas.";
                                        msg += System.Environment.NewLine;
                                        msg += "Tap the green starting square to finish.";

                                        // The tip is shown only while the TipUseAsPattern setting
                                        // is on; the tool type tells ShowTipMessage which tip this
                                        // is.
                                        ProPresenter.App.ShowTipMessage(title, msg, _ida.View.Context, (int)ProPresenter.App.ToolType.UsePattern);
                                    }

                                    // A locked item refuses Down touches in OnTouchEvent, so it
                                    // cannot be dragged while serving as the pattern; alpha 150 of
                                    // 255 draws it partly see-through.
                                    _ida.selectedView.dItem.IsLocked = 1;
                                    _ida.selectedView.SetAlpha(150);
                                    _ida.bPatternMode = true;

                                    _ida.View.Invalidate();
                                    // The toolbar changes are posted to the view's queue, so they
                                    // run after the current click: the tools dialog closes,
                                    // pattern icons appear and the ad bar is hidden.
                                    _ida.View.Post(() => {
                                        _ida.DismissToolsDialog();
                                        _ida.View.Invalidate();

                                        MainActivity.ShowPatternIcons();
                                        _ida.ShowAdBar(false);

                                    });
                                }
                            } 
                            catch { }
                        break;
                        // Deletes the selected object only after a Yes/No confirmation; child 0 is
                        // never offered for deletion.
                        case (int)ActionType.Delete: // delete
                            try 
                            {
                                if (lrview != null && lrview.ChildCount > 0 && _ida != null && _ida.selectedView != null)
                                {
                                    index = lrview.IndexOfChild(_ida.selectedView);
                                    if (index >= 1)  // don't delete the bottom guy
                                    {
                                        if (_ida.selectedView != null)
                                        {
                                            // The dialog is built on _context and titled with the
                                            // item's Common name; No, or cancelling it since it is
                                            // cancelable, leaves everything unchanged.
                                            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(_context);
                                            builder.SetPositiveButton("Yes", (sender, e) =>
                                            {
                                                try
                                                {
                                                    // The conditions are checked again because the
                                                    // selection may have changed while the dialog was
                                                    // open; index is the value captured when the dialog
                                                    // was built.
                                                    if (lrview != null && lrview.ChildCount > 0 && index >= 1 && _ida != null && _ida.selectedView != null)  // don't delete the bottom guy
                                                    {
                                                        _ida.bIsDirty = true;
                                                        InteractiveDesignActivity.bDidSave = false;

                                                        // After the view is detached, its drawing-cache
                                                        // bitmap, its drawable and the view itself are
                                                        // released. Both the .NET and Java collectors are
                                                        // then asked to run so the image memory is returned
                                                        // promptly.
                                                        lrview.DetachView(index);
                                                        Bitmap oBMP = _ida.selectedView.GetDrawingCache(false);
                                                        if (oBMP != null && !oBMP.IsRecycled)
                                                        {
                                                            oBMP.Recycle();
                                                            oBMP.Dispose();
                                                            oBMP = null;
                                                        }
                                                        if (_ida.selectedView.Drawable != null)
                                                        {
                                                            _ida.selectedView.Drawable.Dispose();
                                                            _ida.selectedView.DestroyDrawingCache();
                                                        }
                                                        _ida.selectedView.SetImageBitmap(null);
                                                        _ida.selectedView.Dispose();
                                                        System.GC.Collect(1);
                                                        Java.Lang.JavaSystem.Gc();
                                                        // The redraw and hiding the object icon are posted
                                                        // to run after this button handler returns; errors
                                                        // there are ignored.
                                                        lrview.Post(() =>
                                                        {
                                                            try
                                                            {
                                                                lrview.Invalidate();
                                                                MainActivity.HideObjectIcon();
                                                            }
                                                            catch { }
                                                        });

                                                         // The selection is cleared and the frame hidden and
                                                         // disabled, since there is no longer an object for
                                                         // it to surround.
                                                         _ida.selectedView = null;
                                                        if (_ida != null && _ida.handleView != null)
                                                        {
                                                            _ida.handleView.Visibility = ViewStates.Gone;
                                                            _ida.handleView.Enabled = false;
                                                        }

                                                    }
                                                }
                                                catch { }
                                            });
                                            builder.SetNegativeButton("No", (sender, e) => {});

                                            string title = "Delete: " + _ida.selectedView.dItem.Common + "?";
                                            string message = "Are you sure you want to delete: " + _ida.selectedView.dItem.Common + "?";
                                            builder.SetTitle(title);
                                            builder.SetMessage(message);
                                            builder.SetCancelable(true);
                                            builder.Create().Show();
                                        }
                                    }
                                }
                            } 
                            catch { }
                        break;
                        // Position 5 performs no action here.
                        case 5: // join // moved to always show on objects toolbar
                        break;

                        // Toggles a horizontal flip, using dItem.Var1 as the state (0 normal, 1
                        // flipped). An item with Angle -1 or Var2 "F" is instead reset: angle 0,
                        // Var1 0 and Var2 cleared.
                        case (int)ActionType.HorizontalFlip:  // horizontal flip toggle
                            try 
                            {
                                if (_ida.selectedView != null)
                                {
                                    bool bReset = false;
                                    if (_ida.selectedView.dItem.Angle == -1f || _ida.selectedView.dItem.Var2 == "F")  // ignore flipping for this object
                                    {
                                        bReset = true;
                                        _ida.selectedView.dItem.Angle = 0;
                                        _ida.selectedView.dItem.Var1 = 0;
                                        _ida.selectedView.dItem.Var2 = string.Empty;
                                    }
                                    else
                                    {
                                        // Var1 0 becomes 1 with bReset false, and Var1 1 becomes 0
                                        // with bReset true; any other Var1 value is left unchanged
                                        // and treated as no reset.
                                        if (_ida.selectedView.dItem.Var1 == 0)
                                        {
                                            _ida.selectedView.dItem.Var1 = 1;
                                        }
                                        else if (_ida.selectedView.dItem.Var1 == 1)
                                        {
                                            bReset = true;
                                            _ida.selectedView.dItem.Var1 = 0;
                                        }
                                    }
                                    // FlipImageView receives a null view plus the reset flag; the
                                    // actual image change happens there.
                                    _ida.FlipImageView(null, bReset, true);
                                    _ida.View.Invalidate();
                                }
                            } 
                            catch { }
                        break;

                        // Toggles the rotation slider: a second Rotate while the slider is visible
                        // hides it and returns at once, skipping the final invalidate and frame
                        // raise below.
                        case (int)ActionType.Rotate:  // rotate selected item
                            if(_ida.popseek != null && _ida.seek != null && _ida.View != null)
                            {
                                if(_ida.seek.Visibility == Android.Views.ViewStates.Visible)
                                {
                                    if (_ida.seek != null && _ida.popseek != null && _ida.popseek.IsShowing && _ida.View != null)
                                    {
                                        _ida.seek.Visibility = ViewStates.Gone;
                                        _ida.seek.ClearFocus();
                                        _ida.popseek.ContentView.ClearFocus();
                                        _ida.popseek.Update(0, 0, 1, 1, false);
                                        return;
                                    }
                                }

                                // Slider geometry comes from the main view height. nViewHeight
                                // 1200 gives nInset 100, nPadding 6 (6.25 truncated), px 106 and
                                // nSeekX 112, and the popup is then 700 by 100 pixels, 700 pixels
                                // below the legacy bar.
                                int nInset = (int)(MainActivity.nViewHeight / 12f);
                                int nPadding = (int)(nInset * 0.0625f);
                                int px = nInset + nPadding;
                                int nSeekX = px + nPadding;
                                _ida.popseek.Update(nSeekX, MainActivity._legacybar.Height + nInset * 7, nInset * 7, nInset, false);
                                _ida.popseek.ShowAtLocation(_ida.View, GravityFlags.NoGravity, nSeekX, MainActivity._legacybar.Height + nInset * 7);
                                _ida.seek.Visibility = ViewStates.Visible;

                                // 360 is folded into 0 so both full-turn values put the slider at
                                // the same spot; the angle is truncated to an int for Progress.
                                if (_ida.selectedView.dItem.Angle == 360)
                                    _ida.selectedView.dItem.Angle = 0;
                                _ida.seek.Progress = (int)_ida.selectedView.dItem.Angle;
                            }

                            break;
                    }
                    // After any action that did not return early, the selected object is redrawn
                    // and the frame is raised above the other layers so it stays visible.
                    if (_ida != null && _ida.selectedView != null)                    
                        _ida.selectedView.Invalidate();

                    if(_ida != null && _ida.selectedView != null && _ida.handleView != null)
                        _ida.handleView.BringToFront();
                } 
                catch { }
            }

            private void EndTimer()
            {

            }

            /// <summary>
            /// Draws the image as usual and then, only for the shared frame view while it is
            /// selected and an object is selected, overlays the selection marks. Unrotated items
            /// get a rectangle and four corner knobs; rotated items get a circle and one center
            /// knob.
            /// </summary>
            protected override void OnDraw(Canvas canvas)
            {
                // Both branches call base.OnDraw, so the image is always painted before any marks.
                if (_ida.handleView != null && _ida.handleView != this)
                    base.OnDraw(canvas);
                else
                    base.OnDraw(canvas);  // always call 'Draw'

                // now lets draw our handles
                if (bSelected == true && _ida.handleView != null && _ida.handleView == this && _ida.selectedView != null)
                {
                    // A Paint is created for each draw and disposed at the end of it.
                    Paint divPaint = new Paint();
                    divPaint.Color = Android.Graphics.Color.DimGray;
                    divPaint.StrokeWidth = 1.9f;

                    // The drawing rect is shrunk by DEFAULT_HANDLE_SIZE on every side, giving the
                    // area the selected object occupies inside the frame.
                    Rect rect = new Rect(0, 0, 0, 0);
                    this.GetDrawingRect(rect);

                    rect.Left += DEFAULT_HANDLE_SIZE;
                    rect.Top += DEFAULT_HANDLE_SIZE;
                    rect.Right -= DEFAULT_HANDLE_SIZE;
                    rect.Bottom -= DEFAULT_HANDLE_SIZE;

                    // draw border

                    int nDivSize = 0;
                    // Angle 0, 360 and -1 count as unrotated and get a rectangular border; with
                    // nDivSize 0, each side runs the full length of the inset rect.
                    if (_ida.selectedView.dItem.Angle == 0 || _ida.selectedView.dItem.Angle == 360 || _ida.selectedView.dItem.Angle == -1)
                    {
                        // top
                        canvas.DrawLine(rect.Left + nDivSize, rect.Top, rect.Right - nDivSize, rect.Top, divPaint);  
                        // right 
                        canvas.DrawLine(rect.Right, rect.Top + nDivSize, rect.Right, rect.Bottom - nDivSize, divPaint); 
                        // bottom
                        canvas.DrawLine(rect.Right - nDivSize, rect.Bottom, rect.Left + nDivSize, rect.Bottom, divPaint);       
                        // left 
                        canvas.DrawLine(rect.Left, rect.Bottom - nDivSize, rect.Left, rect.Top + nDivSize, divPaint);

                        // UL
                        canvas.DrawLine(rect.Left, rect.Top + nDivSize, rect.Left + nDivSize, rect.Top, divPaint);
                        //UR
                        canvas.DrawLine(rect.Right - nDivSize, rect.Top, rect.Right, rect.Top + nDivSize, divPaint); 
                        //LR
                        canvas.DrawLine(rect.Right, rect.Bottom - nDivSize, rect.Right - nDivSize, rect.Bottom, divPaint);
                        //LL
                        canvas.DrawLine(rect.Left + nDivSize, rect.Bottom, rect.Left, rect.Bottom - nDivSize, divPaint);
                    }
                    else if ((_ida.selectedView.dItem.Angle != 0 && _ida.selectedView.dItem.Angle != 360 && _ida.selectedView.dItem.Angle != -1))
                    {
                        // Any other angle gets a circle centered in the inset rect, with a
                        // diameter equal to its shorter side; a 200 by 120 rect gives radius 60.
                        // Stroke style is used only for this circle, then switched to
                        // FillAndStroke so the knob drawn next is filled.
                        Point center = new Point(rect.CenterX(), rect.CenterY());
                        int radius = rect.Width();
                        if (radius > rect.Height())
                            radius = rect.Height();
                        // this will draw a complete circle
                      
                        divPaint.SetStyle(Paint.Style.Stroke);
                        canvas.DrawCircle(center.X, center.Y, radius / 2, divPaint);
                        divPaint.SetStyle(Paint.Style.FillAndStroke);
                    }

                    // now lets draw circles

                    this.GetDrawingRect(rect);

                    // The knobs use the full drawing rect, so they sit in the DEFAULT_HANDLE_SIZE
                    // margin outside the border, each with radius nHandleSize / 2. Each gradient
                    // center lies half a radius from its knob's center toward the outer corner,
                    // shading green to dark green, and Clamp keeps dark green past the radius.
                    int nRadius = nHandleSize / 2;
                    int n2Radius = nRadius / 2;
                    RadialGradient circle1Gradient =
                        new RadialGradient(n2Radius, n2Radius, nRadius,
                            Android.Graphics.Color.Green, Android.Graphics.Color.DarkGreen,
                            Android.Graphics.Shader.TileMode.Clamp);
                    RadialGradient circle2Gradient =
                        new RadialGradient((rect.Right - n2Radius), n2Radius, nRadius,
                            Android.Graphics.Color.Green, Android.Graphics.Color.DarkGreen,
                            Android.Graphics.Shader.TileMode.Clamp);
                    RadialGradient circle3Gradient =
                        new RadialGradient((rect.Right - n2Radius), (rect.Bottom - n2Radius), nRadius,
                            Android.Graphics.Color.Green, Android.Graphics.Color.DarkGreen,
                            Android.Graphics.Shader.TileMode.Clamp);
                    RadialGradient circle4Gradient =
                        new RadialGradient(n2Radius, (rect.Bottom - n2Radius), nRadius,
                            Android.Graphics.Color.Green, Android.Graphics.Color.DarkGreen,
                            Android.Graphics.Shader.TileMode.Clamp);

                    // Unrotated items get one knob in each corner, each painted with its own
                    // gradient.
                    if (_ida.selectedView.dItem.Angle == 0f || _ida.selectedView.dItem.Angle == 360f || _ida.selectedView.dItem.Angle == -1)
                    {
                        // paint UL
                        divPaint.SetShader(circle1Gradient);
                        canvas.DrawCircle(rect.Left + nRadius, rect.Top + nRadius, nRadius, divPaint);
                        // paint UR
                        divPaint.SetShader(circle2Gradient);
                        canvas.DrawCircle(rect.Right - nRadius, rect.Top + nRadius, nRadius, divPaint);
                        // paint LR
                        divPaint.SetShader(circle3Gradient);
                        canvas.DrawCircle(rect.Right - nRadius, rect.Bottom - nRadius, nRadius, divPaint);
                        // paint LL
                        divPaint.SetShader(circle4Gradient);
                        canvas.DrawCircle(rect.Left + nRadius, rect.Bottom - nRadius, nRadius, divPaint);
                    }
                    else if (_ida.selectedView.dItem.Angle != 0f && _ida.selectedView.dItem.Angle != 360f && _ida.selectedView.dItem.Angle != -1)
                    {
                        // paint center
                        RadialGradient gradient =
                        new RadialGradient((rect.CenterX() + n2Radius), (rect.CenterY() + n2Radius), nRadius,
                            Android.Graphics.Color.Green, Android.Graphics.Color.DarkGreen,
                            Android.Graphics.Shader.TileMode.Clamp);

                        // Rotated items get a single knob at the center, matching OnTouchEvent,
                        // which disables corner resizing for them.
                        divPaint.SetShader(gradient);

                        canvas.DrawCircle(rect.CenterX(), rect.CenterY(), nRadius, divPaint);
                        gradient.Dispose();
                    }

                    // The gradients and paint are disposed on every draw to release their native
                    // objects.
                    circle1Gradient.Dispose();
                    circle2Gradient.Dispose();
                    circle3Gradient.Dispose();
                    circle4Gradient.Dispose();
                    divPaint.Dispose();

                }
            }

            public override bool OnGenericMotionEvent(MotionEvent e)
            {
                return base.OnGenericMotionEvent(e);
            }

            /// <summary>
            /// Drives selection, dragging, corner resizing and double-tap duplication for both
            /// object views and the shared frame view. It returns true for handled events and false
            /// when a gesture is refused or an exception occurs.
            /// </summary>
            public override bool OnTouchEvent(MotionEvent e)
            {
                try
                {
                    // In pattern mode the touch is left to the base view, so objects stay put
                    // while the pattern outline is traced.
                    if (_ida.bPatternMode)  // pattern operation // don't manipulate the objects
                        return base.OnTouchEvent(e);

                    // A second finger cancels selection and movement, and the event goes to the
                    // base view.
                    if (e.PointerCount > 1)
                    {
                        MainActivity.HideObjectIcon();
                        _ida.selectedView = null;
                        if (_ida.handleView != null)
                        {
                            _ida.handleView.Visibility = ViewStates.Gone;
                            _ida.handleView.Enabled = false;
                        }
                        _ida.bIsMoving = false;
                        _ida.bPointerDown = false;
                        return base.OnTouchEvent(e);
                    }
                }
                catch
                {
                    return base.OnTouchEvent(e);
                }

                // The Mask strips the pointer-index bits, so only the kind of action is compared.
                switch (e.Action & MotionEventActions.Mask)
                {
                    case MotionEventActions.Down:  // start
                        try
                        {

                            // duplicate
                            startTime = e.EventTime;
                            // Each Down stores its time, counts toward a double tap and records
                            // the current frame, so Up can check that both taps hit the same
                            // frame. The selection branches below reset the counter, so only
                            // touches on the frame itself keep counting.
                            clickCount++;
                            _DThandleView = _ida.handleView;

                            // While the scroll view reports bScaling, Down returns false, and
                            // Android then sends this view none of the rest of that gesture.
                            if (_ida.bIsMoving)
                            {
                                if (((HVScrollView)_ida.View).bScaling)
                                {
                                    return false;
                                }
                            }
                            if (_ida.handleView != null && ((HVScrollView)_ida.View).bScaling)
                            {
                                return false;
                            }

                            // Locked objects, such as one in use as a pattern, refuse the touch.
                            if (dItem != null && dItem.IsLocked > 0) return false;

                            // Touching a different object first deselects the current one, hides
                            // its frame and clears all double-tap state.
                            if (_ida.selectedView != null && _ida.selectedView != this && _ida.handleView != null && _ida.handleView != this && !((HVScrollView)_ida.View).bScaling)
                            {
                                // deselect the previously selected guy
                                MainActivity.HideObjectIcon();
                                UnCheckObjectTags();
                                _ida.selectedView.bSelected = false;
                                _ida.selectedView.Invalidate();
                                _ida.handleView.Visibility = ViewStates.Gone;
                                _ida.handleView.Enabled = false;
                                clickCount = 0;
                                duration = 0;
                                startTime = 0;
                                _DThandleView = null;
                                _ida.bIsMoving = false;
                            }

                            // Touching an object, not the frame, selects it and wraps the frame
                            // around it with a DEFAULT_HANDLE_SIZE margin. An object at (200, 300)
                            // sized 100 by 80 with a margin of 10 gets a frame at (190, 290) sized
                            // 120 by 100.
                            if (_ida.handleView != null && _ida.handleView != this && !((HVScrollView)_ida.View).bScaling)
                            {
                                _ida.selectedView = this;

                                _ida.handleView.Visibility = ViewStates.Visible;
                                _ida.handleView.Enabled = true;
                                _ida.handleView.bSelected = true;

                                // Raising the frame above every layer lets it take the following
                                // touches over the object.
                                _ida.handleView.BringToFront();
                                _ida.handleView.Scale((int)(GetX() - DEFAULT_HANDLE_SIZE), (int)(GetY() - DEFAULT_HANDLE_SIZE), Width + DEFAULT_HANDLE_SIZE * 2, Height + DEFAULT_HANDLE_SIZE * 2);

                                MainActivity.ShowObjectIcon();
                                UpdateObjectTags();
                                clickCount = 0;
                                duration = 0;
                                startTime = 0;
                                _DThandleView = null;
                                _ida.bIsMoving = false;

                            }


                            // The Down position and edges are kept so Move can compute deltas, and
                            // so the LR, UR and LL resizes can work from the saved right and
                            // bottom edges.
                            touchX = e.GetX();
                            touchY = e.GetY();

                            saveRight = Right;
                            saveBottom = Bottom;
                            saveTop = Top;
                            saveLeft = Left;

                            saveX = GetX();
                            saveY = GetY();

                            // The view marks itself selected and redraws; OnDraw paints marks only
                            // when the view is also the frame.
                            bSelected = true;
                            Invalidate();

                            // A view narrower or shorter than MEDIUM_HANDLE_SIZE is grown by one
                            // pixel per side so the corner tests have room.
                            if (Width < MEDIUM_HANDLE_SIZE)
                            {
                                Right += 1;
                                Left -= 1;
                            }
                            if (Height < MEDIUM_HANDLE_SIZE)
                            {
                                Bottom += 1;
                                Top -= 1;
                            }

                            // calc our handle rects

                            RectF touchRect = new RectF(touchX, touchY, touchX + 2, touchY + 2);
                            // Each corner is tested by intersecting a 2 by 2 box at the touch
                            // point with an nHandleSize square at that corner; the four flags
                            // choose the resize mode for Move.
                            RectF handleRect = new RectF(Left, Top, Left + nHandleSize, Top + nHandleSize);
                            if (touchRect.Intersect(handleRect))
                                bULHit = true;
                            else
                                bULHit = false;

                            handleRect.Set(Width - nHandleSize, Top, Width, Top + nHandleSize);
                            if (touchRect.Intersect(handleRect))
                                bURHit = true;
                            else
                                bURHit = false;

                            handleRect.Set(Width - nHandleSize, Bottom - nHandleSize, Width, Bottom);
                            if (touchRect.Intersect(handleRect))
                                bLRHit = true;
                            else
                                bLRHit = false;

                            handleRect.Set(Left, Bottom - nHandleSize, Left + nHandleSize, Bottom);
                            if (touchRect.Intersect(handleRect))
                                bLLHit = true;
                            else
                                bLLHit = false;

                            _ida.bIsMoving = false;

                            // Rotated objects cannot be corner-resized, so all hits are cleared
                            // and a drag moves them instead.
                            if (_ida.selectedView != null && _ida.selectedView.dItem.Angle != 0 && _ida.selectedView.dItem.Angle != 360 && _ida.selectedView.dItem.Angle != -1)  // ignore this rect for rotated
                            {
                                bULHit = false;
                                bURHit = false;
                                bLRHit = false;
                                bLLHit = false;
                            }
                            // A touch on the frame that misses every corner and lands outside the
                            // inset object area deselects and hides the frame. A touch inside it
                            // sets bPointerDown, so tiny jitter during Move is not counted as
                            // movement.
                            if (!bULHit && !bURHit && !bLRHit && !bLLHit && _ida.handleView != null && _ida.handleView == this && _ida.selectedView != null)
                            {
                                Rect rect = new Rect(0, 0, 0, 0);
                                _ida.handleView.GetDrawingRect(rect);

                                rect.Left += DEFAULT_HANDLE_SIZE;
                                rect.Top += DEFAULT_HANDLE_SIZE;
                                rect.Right -= DEFAULT_HANDLE_SIZE;
                                rect.Bottom -= DEFAULT_HANDLE_SIZE;

                                if (!rect.Intersects((int)touchX, (int)touchY, (int)touchX + 2, (int)touchY + 2))
                                {
                                    MainActivity.HideObjectIcon();
                                    _ida.selectedView = null;
                                    _ida.handleView.Visibility = ViewStates.Gone;
                                    _ida.handleView.Enabled = false;

                                    return base.OnTouchEvent(e);    // done, we are deselected
                                }

                                _ida.bPointerDown = true;

                            }

                            // Corner flags are kept only for the frame; when the touched view is
                            // the selected object they are cleared, so resizing happens only
                            // through the frame.
                            if ((bULHit || bURHit || bLRHit || bLLHit) && _ida.selectedView == this)
                            {
                                bULHit = false;
                                bURHit = false;
                                bLRHit = false;
                                bLLHit = false;
                            }

                            // The base view still receives the Down, but its return value is
                            // ignored.
                            base.OnTouchEvent(e);
                        }
                        catch
                        {
                            // Any exception clears the corner flags and refuses the gesture.
                            bULHit = false;
                            bURHit = false;
                            bLRHit = false;
                            bLLHit = false;
                            return false;
                        }
                        break;
                    case MotionEventActions.Up:  // end
                        try
                        {
                            // Up ends the pointer-down state that Move uses to damp jitter.
                            _ida.bPointerDown = false;

                            // This tap's press time is added to duration. When clickCount reaches
                            // 2, the sum is within MAX_DURATION and the frame is the one recorded
                            // at Down, the object is duplicated through the scroll view's first
                            // child, provided it is a LayerRelativeView.
                            long downDur = e.EventTime - startTime;
                            duration += downDur;
                            if (clickCount == 2)
                            {
                                if (duration <= MAX_DURATION)
                                {
                                    if (_ida != null && _ida.View != null && _ida.handleView != null && _ida.handleView == _DThandleView)
                                    {
                                        // reset
                                        clickCount = 0;
                                        duration = 0;
                                        startTime = 0;
                                        _DThandleView = null;
                                        View tempView = ((ViewGroup)_ida.View).GetChildAt(0);
                                        if (tempView != null && tempView.GetType() == typeof(LayerRelativeView))
                                        {
                                            ((LayerRelativeView)tempView).DuplicateObject();
                                        }
                                    }
                                }
                                // reset
                                clickCount = 0;
                                duration = 0;
                                startTime = 0;
                                _DThandleView = null;
                            }
                            // A count of 1 is kept so the next Down can make it 2; a count of 0
                            // only clears the timing state.
                            if (clickCount == 0)
                            {
                                clickCount = 0;
                                duration = 0;
                                startTime = 0;
                                _DThandleView = null;

                            }

                            // Every Up clears movement and the corner flags, then redraws the
                            // scroll view.
                            _ida.bIsMoving = false;
                            bULHit = false;
                            bURHit = false;
                            bLRHit = false;
                            bLLHit = false;

                            _ida.View.Invalidate();

                        }
                        catch
                        {
                            bULHit = false;
                            bURHit = false;
                            bLRHit = false;
                            bLLHit = false;
                            return false;
                        }
                        break;
                    case MotionEventActions.Move:  // drag
                        try
                        {
                            // The first two branches are empty; only a view that is neither the
                            // selected object nor the frame is flagged as moving here.
                            if (_ida.selectedView != null && _ida.handleView != null && _ida.selectedView == this)
                            {

                            }
                            else if (_ida.handleView == this)
                            {

                            }
                            else
                            {
                                _ida.bIsMoving = true;
                            }

                            // Deltas are measured from the Down position, so a finger moving 10
                            // pixels right gives deltaX -10, and a move of SetX(GetX() + 10).
                            deltaX = touchX - e.GetX();
                            deltaY = touchY - e.GetY();

                            // Motion above 0.75 pixels on either axis counts as a drag; smaller
                            // motion after a Down inside the frame clears the moving flag.
                            if (Math.Abs(deltaX) > 0.75f || Math.Abs(deltaY) > 0.75f)
                            {
                                _ida.bIsMoving = true;

                            }
                            else
                            {
                                if (_ida.bPointerDown)
                                    _ida.bIsMoving = false;
                            }

                            // A drag cancels any double tap in progress and sets the dirty flag.
                            if (_ida.bIsMoving)
                            {
                                clickCount = 0;
                                duration = 0;
                                startTime = 0;
                                _DThandleView = null;
                                _ida.bIsDirty = true;
                                InteractiveDesignActivity.bDidSave = false;
                            }

                            // An object below MEDIUM_HANDLE_SIZE is grown one pixel per side per
                            // pass, together with this view, until it reaches the minimum, and the
                            // rest of this event is skipped; width 20 with a minimum of 30 takes
                            // five passes.
                            if (_ida.selectedView != null)
                            if (_ida.selectedView.Width < MEDIUM_HANDLE_SIZE)
                            {
                                while (_ida.selectedView.Width < MEDIUM_HANDLE_SIZE)
                                {
                                    _ida.selectedView.Right += 1;
                                    _ida.selectedView.Left -= 1;
                                    Right += 1;
                                    Left -= 1;
                                }
                                break;
                            }
                            if (_ida.selectedView != null)
                            if (_ida.selectedView.Height < MEDIUM_HANDLE_SIZE)
                            {
                                while (_ida.selectedView.Height < MEDIUM_HANDLE_SIZE)
                                {
                                    _ida.selectedView.Bottom += 1;
                                    _ida.selectedView.Top -= 1;
                                    Bottom += 1;
                                    Top -= 1;
                                }
                                break;
                            }
                            // While a corner is held and the object is still under the minimum on
                            // an axis with motion, the event is ignored.
                            if(bULHit || bURHit || bLRHit || bLLHit)
                            {
                                if (_ida.selectedView != null)
                                if (_ida.selectedView.Width < MEDIUM_HANDLE_SIZE && deltaX != 0)
                                {
                                    break;
                                }
                                if (_ida.selectedView != null)
                                if (_ida.selectedView.Height < MEDIUM_HANDLE_SIZE && deltaY != 0)
                                {
                                    break;
                                }
                            }

                            if (bULHit == true)
                            {
                                // Upper-left: the left and top edges and the view position all
                                // shift by the delta, so the lower-right corner stays where it
                                // was.
                                Left = (int)(Left - deltaX);
                                Top = (int)(Top - deltaY);
                                Right = (int)(Right + deltaX + 0.5);
                                Bottom = (int)(Bottom + deltaY + 0.5);
                                SetX(GetX() - deltaX);
                                SetY(GetY() - deltaY);
                            }
                            else if (bURHit)
                            {
                                // Upper-right: the right edge follows the finger from its saved
                                // value, and the top edge and Y shift by deltaY, with the Y shift
                                // half a pixel smaller in size.
                                Right = saveRight - (int)deltaX;
                                Top -= (int)deltaY;
                                if (deltaY > 0)
                                {
                                    SetY(GetY() - (deltaY - .5f));
                                }
                                else
                                {
                                    SetY(GetY() - (deltaY + .5f));
                                }
                            }
                            else if (bLRHit)
                            {
                                // Lower-right: both far edges follow the finger from their saved
                                // values, so the view's position does not change.
                                Right = saveRight - (int)deltaX;
                                Bottom = saveBottom - (int)deltaY;
                            }
                            else if (bLLHit)
                            {
                                // Lower-left: the left edge and X shift by deltaX, with the X
                                // shift half a pixel smaller in size, while the bottom follows
                                // from its saved value.
                                Left -= (int)deltaX;
                                Bottom = saveBottom - (int)deltaY;
                                if (deltaX > 0)
                                    SetX(GetX() - (deltaX - .5f));
                                else
                                    SetX(GetX() - (deltaX + .5f));
                            }
                            else  // move whole view
                            {
                                // With no corner held, rotated objects and the frame move by the
                                // delta. A plain unrotated object does not move itself; it raises
                                // the frame and gives it focus.
                                if (_ida.selectedView != null && (_ida.selectedView.dItem.Angle != 0 && _ida.selectedView.dItem.Angle != 360 && _ida.selectedView.dItem.Angle != -1))  // ignore this rect for rotated
                                {
                                    SetX(GetX() - deltaX);
                                    SetY(GetY() - deltaY);
                                }
                                else
                                {
                                    if (_ida.handleView != null && _ida.handleView == this && _ida.selectedView != null)
                                    {
                                        SetX(GetX() - deltaX);
                                        SetY(GetY() - deltaY);
                                    }
                                    else
                                    {
                                        _ida.handleView.BringToFront();
                                        _ida.handleView.RequestFocus();
                                    }
                                }
                            }

                            // If resizing has collapsed the width, the right edge is reset to
                            // DEFAULT_HANDLE_SIZE past Left and the flags are cleared. A synthetic
                            // Up is then dispatched, so the Up branch resets the tap and move
                            // state.
                            if (Width < 1)  // going negative, cancel touch
                            {
                                bSelected = false;
                                Right = Left + DEFAULT_HANDLE_SIZE;
                                bULHit = bURHit = bLRHit = bLLHit = false;
                                bSelected = false;
                                _ida.bIsMoving = false;
                                this.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.Up, 0, 0, MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn | MetaKeyStates.ShiftRightOn));
                                break;  // ignore this for now
                            }
                            // The same collapse guard for height, resetting the bottom edge.
                            if (Height < 1)  // going negative, cancel touch
                            {
                                bSelected = false;
                                Bottom = Top + DEFAULT_HANDLE_SIZE;
                                bULHit = bURHit = bLRHit = bLLHit = false;
                                bSelected = false;
                                _ida.bIsMoving = false;
                                this.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.Up, 0, 0, MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn | MetaKeyStates.ShiftRightOn));
                                break;  // ignore this for now
                            }

                            // The current size is committed as new RelativeLayout parameters so
                            // the next layout pass keeps it.
                            LayoutParameters = new RelativeLayout.LayoutParams(Width, Height);

                            // When the frame was dragged, the selected object follows it, inset by
                            // DEFAULT_HANDLE_SIZE. A frame at (190, 290) sized 120 by 100 with a
                            // margin of 10 puts the object at (200, 300) sized 100 by 80.
                            if (_ida.handleView != null && _ida.handleView == this && _ida.selectedView != null)
                            {
                                _ida.bIsDirty = true;
                                InteractiveDesignActivity.bDidSave = false;

                                _ida.selectedView.SetX(GetX() + DEFAULT_HANDLE_SIZE);
                                _ida.selectedView.SetY(GetY() + DEFAULT_HANDLE_SIZE);
                                _ida.selectedView.LayoutParameters = new RelativeLayout.LayoutParams(Width - DEFAULT_HANDLE_SIZE * 2, Height - DEFAULT_HANDLE_SIZE * 2);
                            }
                            else if (_ida.selectedView != null && _ida.selectedView == this && _ida.handleView != null && !((HVScrollView)_ida.View).bScaling)
                            {
                                // When the selected object itself was dragged, the frame is
                                // refitted around it only for angle 0 or 360.
                                if (_ida.selectedView.dItem.Angle == 0 || _ida.selectedView.dItem.Angle == 360)
                                    _ida.handleView.Scale((int)(GetX() - DEFAULT_HANDLE_SIZE), (int)(GetY() - DEFAULT_HANDLE_SIZE), Width + DEFAULT_HANDLE_SIZE * 2, Height + DEFAULT_HANDLE_SIZE * 2);

                            }
                        }
                        catch
                        {
                            bULHit = false;
                            bURHit = false;
                            bLRHit = false;
                            bLLHit = false;
                            return false;
                        }
                        break;
                }
                // Events that get this far are reported as consumed.
                return true;
            }
        }
    }
}
