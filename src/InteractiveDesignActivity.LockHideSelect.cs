/*
 * Lets the user find overlapping objects, reorder, lock, hide and pick the objects drawn in the
 * design canvas, and leave pattern drawing mode. Every method reaches the canvas the same way: the
 * LayerRelativeView that is child 0 of the HVScrollView. Each method then walks that canvas's
 * children from index 1, so child 0 is never examined or moved. Child lookups match on the exact
 * LayerImageView type, and items are told apart by dItem.IsPattern. The three dialogs are built
 * from Android.Dialog sections, shown through View.Post, and change the shared selectedView and
 * handleView fields that the drag handle and object icon depend on.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;

#region Application Specific 

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.OS;

using Android.Dialog;

using MonoCross.Droid;
using ProPresenter;
using MonoCross.Utilities.Drawing;

#endregion

namespace TelnoBex.Droid
{
	public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        #region Map selection

        /// <summary>
        /// Returns the canvas child indices of non-pattern objects whose on-screen box overlaps vs.
        /// The indices are valid only until the children are reordered, for example by
        /// AutoReorderView.
        /// </summary>
        List<int> GetOverlappingObjects(LayerImageView vs)
        {
            List<int> lRet = new List<int>();
            // A null vs gives an empty list rather than null, so callers can always iterate the
            // result.
            if (vs == null) return lRet;

            View v = ((HVScrollView)View).GetChildAt(0);
            if (v != null && v.GetType() == typeof(LayerRelativeView))
            {
                // Builds vs's box from its current view position and size, not from dItem, so an
                // object being dragged is tested where it is drawn.
                RectF r = new RectF(vs.GetX(), vs.GetY(), vs.GetX() + vs.Width, vs.GetY() + vs.Height);
                for (int i = 1; i < ((LayerRelativeView)v).ChildCount; i++)
                {
                    View img = ((LayerRelativeView)v).GetChildAt(i);
                    // The exact type test skips subclasses of LayerImageView. IsPattern < 1 leaves
                    // pattern layers out of the overlap set.
                    if (img != null && img.GetType() == typeof(LayerImageView) && ((LayerImageView)img).dItem != null && ((LayerImageView)img).dItem.IsPattern < 1)
                    {
                        // Leaves out vs itself, which would always overlap, and the drag handle,
                        // which is sized to surround the selection.
                        if (vs == (LayerImageView)img || img == handleView) continue;
                        // Android's RectF.Intersects uses strict comparisons, so edges that only
                        // touch don't count. A vs spanning x 0 to 100 and an object starting at x
                        // 100 are not reported.
                        if (r.Intersects(img.GetX(), img.GetY(), img.GetX() + img.Width, img.GetY() + img.Height))
                            lRet.Add(i);
                    }
                }
            }

            return lRet;
        }

        #endregion

        #region Pattern ... PolyDraw
        /// <summary>
        /// Leaves pattern mode: drops the collected points, removes and disposes the polygon
        /// overlay, and turns the selected object back into a normal, unlocked, opaque item. Any
        /// exception is swallowed, and the steps after the failing one are skipped.
        /// </summary>
        public void CancelPattern()
        {
            try
            {
                if (View == null) return;
                // Returns early when a model exists but has neither Files nor Items. With no model
                // at all, cleanup still runs.
                if (Model != null && Model.Files == null && Model.Items == null) return;

                // The icon and ad bar changes are queued on the view's UI thread, so they happen
                // after this method returns.
                View.Post(() => 
                    {
                        MainActivity.HidePatternIcons();
                        ShowAdBar( true );
                    });

                bPatternMode = false;

                if (PatternPoints != null)
                {
                    // After clearing, the list is dropped, so CancelLastPoint and later pattern
                    // code see null until a new list is created.
                    PatternPoints.RemoveRange(0, PatternPoints.Count);
                    PatternPoints.Clear();
                    PatternPoints = null;
                }

                if (patternPolygon != null)
                {
                    View v = ((HVScrollView)View).GetChildAt(0);
                    if (v != null && v.GetType() == typeof(LayerRelativeView))
                    {
                        // The polygon is detached only if it is still a canvas child (index > -1).
                        // Its drawing cache is released and it is disposed either way.
                        int nIndex = ((LayerRelativeView)v).IndexOfChild(patternPolygon);
                        if (nIndex > -1)
                            ((LayerRelativeView)v).DetachView(nIndex);
                    }
                    patternPolygon.DestroyDrawingCache();

                    patternPolygon.Dispose();
                    patternPolygon = null;

                    bPatternMode = false;
                }

                // Resets the flags that pattern mode puts on the selected object, so it is again
                // unlocked and an ordinary item. This assumes its dItem is set; if not, the
                // exception is swallowed here.
                if (selectedView != null)
                {
                    selectedView.dItem.IsLocked = (float)0;
                    selectedView.dItem.IsPattern = (float)0;
                    selectedView.SetAlpha(255);
                    // The object icon comes back only when the object is still marked selected.
                    if (selectedView.bSelected)
                        View.Post(() => { MainActivity.ShowObjectIcon(); });
                }
            }
            catch { }
        }

        /// <summary>
        /// Undoes the most recent pattern point. It needs at least two points, so one always
        /// remains. With 3 points, the last is removed and the polygon is redrawn from the 2 left.
        /// </summary>
        public void CancelLastPoint()
        {
            if (PatternPoints != null && PatternPoints.Count > 1 && patternPolygon != null)
            {
                PatternPoints.RemoveRange(PatternPoints.Count - 1, 1);
                // Passes the whole shortened list back to the polygon rather than removing one
                // point from it, so the polygon's shape always follows PatternPoints.
                patternPolygon.AddPoints(PatternPoints);
                patternPolygon.Invalidate();
            }
        }

        #endregion

        #region Background Lock - Unlock

        /// <summary>
        /// Stores the background lock flag and confirms the new state with a short toast. View must
        /// be non-null here, because its Context is used for the toast.
        /// </summary>
        public void SetBackgroundLock(bool bSet)
        {
            bLockBackground = bSet;

            string sMsg = "Background Movement Locked";
            if (!bSet)
                sMsg = "Background Movement Unlocked";

            Toast.MakeText(View.Context, sMsg, ToastLength.Short).Show();
        }

        #endregion

        #region Auto Reorder View

        /// <summary>
        /// Restacks one object among the canvas children so that it draws above the objects whose
        /// bottom edge is at or above its own, then moves all pattern layers under every
        /// non-pattern object. Child 0 stays in place.
        /// </summary>
        void AutoReorderView(LayerRelativeView lrv, LayerImageView control)
        {
            if (lrv == null || control == null) return;

            List<LayerImageView> pArrangeLayers = new List<LayerImageView>();

            pArrangeLayers.Clear();
            if (control != null && control.dItem != null && control.dItem.IsPattern < 1)
            {
                if (lrv != null && lrv.GetType() == typeof(LayerRelativeView))
                {
                    int nIndex = lrv.IndexOfChild(control);
                    // A non-pattern control sitting above index 1 is first moved to index 1, just
                    // over child 0. The later scan can then only move it forward.
                    if (nIndex > 1)
                    {
                        lrv.DetachView(nIndex);
                        lrv.AttachView(control, 1, control.LayoutParameters);
                    }
                }
            }

            if (lrv != null && lrv.GetType() == typeof(LayerRelativeView))
            {
                for (int i = 1; i < lrv.ChildCount; i++)
                {
                    View img = lrv.GetChildAt(i);
                    if (img != null && img.GetType() == typeof(LayerImageView) && ((LayerImageView)img).dItem != null && ((LayerImageView)img).dItem.IsPattern < 1)
                    {
                        // Compares bottom edges from the model (Position.Y + Size.Height), not
                        // view coordinates. Take control with bottom 200 and children A (bottom
                        // 150) and B (bottom 250) in that order. Control passes A and stops there,
                        // giving child 0, A, control, B. Control ends right after the last
                        // matching item in child order. Non-matching items before it stay below
                        // it.
                        if (control != (LayerImageView)img && control.dItem.Position.Y + control.dItem.Size.Height >= ((LayerImageView)img).dItem.Position.Y + ((LayerImageView)img).dItem.Size.Height)
                        {
                            int nNew = lrv.IndexOfChild(img);
                            int nIndex = lrv.IndexOfChild(control);
                            // Detaching a control that sits below the item shifts the item down
                            // one, so control then goes in right after it at the item's old index.
                            if (nIndex < nNew) nNew--;
                            // Keeps the insert position inside the child list before the control
                            // is detached and reattached.
                            if (nNew < lrv.ChildCount - 1)
                            {
                                lrv.DetachView(nIndex);
                                lrv.AttachView(control, nNew + 1, control.LayoutParameters);
                            }
                        }
                    }
                }
            }

            if (lrv != null && lrv.GetType() == typeof(LayerRelativeView))
            {
                for (int i = 1; i < lrv.ChildCount; i++)
                {
                    View img = lrv.GetChildAt(i);
                    // Collects pattern layers in child order, after the control has been placed,
                    // so their relative order can be kept.
                    if (img != null && img.GetType() == typeof(LayerImageView) && ((LayerImageView)img).dItem != null && ((LayerImageView)img).dItem.IsPattern > 0)
                    {
                        pArrangeLayers.Add((LayerImageView)img);
                    }
                }
            }

            if (pArrangeLayers.Count > 0)
            {
                // Walks the collected patterns from last to first and moves each one to index 1.
                // The earliest pattern is moved last, so the patterns end at indices 1..n in their
                // original order. An item already at index 1 is left where it is.
                for (int i = pArrangeLayers.Count; i > 0; i--)
                {
                    if (lrv != null && lrv.GetType() == typeof(LayerRelativeView))
                    {
                        LayerImageView lv = pArrangeLayers[i - 1];
                        int nIndex = lrv.IndexOfChild(lv);
                        if (nIndex > 1)
                        {
                            lrv.DetachView(nIndex);
                            lrv.AttachView(lv, 1, lv.LayoutParameters);
                        }
                    }
                }
            }
        }

        #endregion

        #region Object Lock-Unlock Change

        /// <summary>
        /// Sets IsLocked to 1 or 0 on every exact-type LayerImageView child with a dItem, pattern
        /// layers included, then redraws the canvas. Only the model flag changes here; view
        /// visibility and selection are left alone.
        /// </summary>
        public void ChangeObjectLock(bool bLock)
        {
            try
            {
                View v = ((HVScrollView)View).GetChildAt(0);
                if (v != null && v.GetType() == typeof(LayerRelativeView))
                {
                    for (int i = 1; i < ((LayerRelativeView)v).ChildCount; i++)
                    {
                        View img = ((LayerRelativeView)v).GetChildAt(i);
                        if (img != null && img.GetType() == typeof(LayerImageView) && ((LayerImageView)img).dItem != null)
                        {
                            float fL = 0;
                            if (bLock)
                                fL = 1;
                            else
                                fL = 0;
                            ((LayerImageView)img).dItem.IsLocked = fL;
                        }
                    }
                    View.Invalidate();
                }
            }
            catch { }
        }

        #endregion

        #region Object Hide-Show Change SubCat

        /// <summary>
        /// Hides or shows every object. IsHidden and the view's visibility are set together so the
        /// model and the screen agree. Gone also removes the view from layout, not just from
        /// drawing.
        /// </summary>
        public void ChangeObjectHide(bool bHide)
        {
            try
            {
                View v = ((HVScrollView)View).GetChildAt(0);
                if (v != null && v.GetType() == typeof(LayerRelativeView))
                {
                    for (int i = 1; i < ((LayerRelativeView)v).ChildCount; i++)
                    {
                        View img = ((LayerRelativeView)v).GetChildAt(i);
                        if (img != null && img.GetType() == typeof(LayerImageView) && ((LayerImageView)img).dItem != null)
                        {
                            float fL = 0;
                            if (bHide)
                                fL = 1;
                            else
                                fL = 0;
                            ((LayerImageView)img).dItem.IsHidden = fL;
                            if (fL == 1)
                                ((LayerImageView)img).Visibility = ViewStates.Gone;
                            else
                                ((LayerImageView)img).Visibility = ViewStates.Visible;
                        }
                    }
                    View.Invalidate();
                }
            }
            catch { }
        }

        /// <summary>
        /// Toggles the hidden state of each object whose image folder matches sSubCat. Each match
        /// flips on its own, so a subcategory with mixed states stays mixed, with every state
        /// reversed.
        /// </summary>
        public void ChangeObjectHideSubCategory(string sSubCat)
        {
            try
            {
                View v = ((HVScrollView)View).GetChildAt(0);
                if (v != null && v.GetType() == typeof(LayerRelativeView))
                {
                    for (int i = 1; i < ((LayerRelativeView)v).ChildCount; i++)
                    {
                        View img = ((LayerRelativeView)v).GetChildAt(i);
                        if (img != null && img.GetType() == typeof(LayerImageView) && ((LayerImageView)img).dItem != null)
                        {
                            string sPic = ((LayerImageView)img).dItem.ImageFileName;
                            // Reduces ImageFileName to its parent folder name. With '/' as
                            // separator, "a/Shrubs/rose.png" becomes "a/Shrubs" and then
                            // "/Shrubs", keeping the leading separator, while "Shrubs/rose.png"
                            // becomes "Shrubs" without one. sSubCat must match that exact form. A
                            // name with no separator is kept whole and matches no subcategory.
                            if (sPic.LastIndexOf(Path.DirectorySeparatorChar) != -1)
                                sPic = sPic.Remove(sPic.LastIndexOf(Path.DirectorySeparatorChar));
                            if (sPic.LastIndexOf(Path.DirectorySeparatorChar) != -1)
                                sPic = sPic.Substring(sPic.LastIndexOf(Path.DirectorySeparatorChar));
                            // The comparison is ordinal and case-sensitive, so sSubCat must match
                            // the reduced path exactly, including any leading separator.
                            if (sSubCat == sPic)
                            {
                                float fL = ((LayerImageView)img).dItem.IsHidden;
                                // Flips on the current value: 0 becomes 1, and any nonzero value
                                // becomes 0.
                                if (((LayerImageView)img).dItem.IsHidden == 0)
                                    fL = 1;
                                else
                                    fL = 0;
                                ((LayerImageView)img).dItem.IsHidden = fL;
                                if (fL == 1)
                                    ((LayerImageView)img).Visibility = ViewStates.Gone;
                                else
                                    ((LayerImageView)img).Visibility = ViewStates.Visible;
                            }
                        }
                    }
                    View.Invalidate();
                }
            }
            catch { }
        }


        #endregion

        #region Object Lock -Unlock Dialog

        /// <summary>
        /// Builds a full-height dialog with Lock All / Unlock All buttons and one checkbox per
        /// object, then shows it on the UI thread. Ticking a checkbox locks or unlocks that object
        /// and selects it with the drag handle. Selection and handle are cleared again when the
        /// dialog opens and when it closes.
        /// </summary>
        public void ShowLockDialog()
        {
            try
            {
                Dialog dialog = null;
                Section sectionD = new Section();
                Section objects = new Section("Lock - Unlock Individual Objects");
                {
                    // All - none
                    var all = new ButtonElement("Lock All Objects", delegate
                    {
                        try
                        {
                            ChangeObjectLock(true);
                            // Every entry in objects is cast to CheckboxElement, so this section
                            // must hold only checkboxes.
                            for (int i = 0; i < objects.Count; i++)
                            {
                                ((CheckboxElement)objects[i]).Value = true;
                            }
                        }
                        catch { }
                    });

                    var none = new ButtonElement("Unlock All Objects", delegate
                    {
                        try
                        {
                            ChangeObjectLock(false);
                            for (int i = 0; i < objects.Count; i++)
                            {
                                ((CheckboxElement)objects[i]).Value = false;
                            }
                        }
                        catch { }
                    });
                    // The two bulk buttons go in an untitled section, which the root adds first,
                    // above the per-object list.
                    sectionD.Add(all); sectionD.Add(none);

                    // subs
                    View v = ((HVScrollView)View).GetChildAt(0);
                    if (v != null && v.GetType() == typeof(LayerRelativeView))
                    {
                        for (int i = 1; i < ((LayerRelativeView)v).ChildCount; i++)
                        {
                            View img = ((LayerRelativeView)v).GetChildAt(i);
                            if (img != null && img.GetType() == typeof(LayerImageView) && ((LayerImageView)img).dItem != null)
                            {

                                bool b = false;
                                if (((LayerImageView)img).dItem.IsLocked > 0) b = true;
                                // Each checkbox is labeled with the object's Common text and
                                // starts ticked when IsLocked is above 0.
                                var element = new CheckboxElement(((LayerImageView)img).dItem.Common, b, "", Resource.Drawable.label_normal1);
                                // img and element are declared inside the loop body, so each
                                // handler keeps its own object. Changing one checkbox affects only
                                // that object.
                                element.Changed += new EventHandler(delegate (object sender, EventArgs e)
                                {
                                    try
                                    {

                                        float f = 0;
                                        if (element.Value) f = 1; else f = 0;
                                        ((LayerImageView)img).dItem.IsLocked = f;

                                        if (handleView != null)
                                        {
                                            selectedView = (LayerImageView)img;
                                            selectedView.bSelected = true;

                                            handleView.Visibility = ViewStates.Visible;
                                            handleView.Enabled = true;

                                            handleView.bSelected = true;
                                            handleView.BringToFront();

                                            // Places the handle around the object: its position
                                            // minus nGlobalHandleSize and its size plus twice
                                            // that. An object at (100, 50) sized 40x30, with a
                                            // handle size of 10, gets a handle at (90, 40) sized
                                            // 60x50.
                                            handleView.Scale(((LayerImageView)img).GetX() - nGlobalHandleSize, ((LayerImageView)img).GetY() - nGlobalHandleSize, ((LayerImageView)img).Width + (nGlobalHandleSize * 2), ((LayerImageView)img).Height + (nGlobalHandleSize * 2));
                                            View.Invalidate();
                                            MainActivity.ShowObjectIcon();
                                        }
                                    }
                                    catch { }
                                });
                                objects.Add(element);
                            }
                        }
                    }

                }

                // produce our root elment
                var root = new RootElement("Lock - Unlock Objects");
                {
                    root.Add(sectionD);
                    root.Add(objects);
                }

                // The adapter and ListView are built before the post. The queued lambda then only
                // creates and configures the window.
                var adapter = new DialogAdapter(View.Context, root);
                var lv = new ListView(View.Context)
                {
                    Adapter = adapter
                };

                View.Post(() =>
                {
                    try
                    {
                        dialog = new Dialog(View.Context, Android.Resource.Style.Theme);
                        dialog.SetTitle("Lock - Unlock Objects");
                        dialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                        dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                        // Width is a third of the screen, or half on dense screens: taller than
                        // 720 px with density over 2, or at most 720 px with density 2 or more. A
                        // 1080x1920 screen at density 3 gets 540 px. At density 1.5 it gets 360
                        // px.
                        int w = Resources.DisplayMetrics.WidthPixels / 3;
                        // The height is always the full screen height; only the width changes with
                        // screen density.
                        if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) || (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
                        {
                            w = Resources.DisplayMetrics.WidthPixels;
                            w = (w / 2);
                        }
                        dialog.Window.SetLayout(w, Resources.DisplayMetrics.HeightPixels);

                        lv.SetBackgroundColor(Color.Argb(175, 200, 200, 200));

                        dialog.SetContentView(lv);
                        dialog.SetFeatureDrawableResource(WindowFeatures.LeftIcon, Resource.Drawable.settings_icon);
                        dialog.Window.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal);
                        dialog.SetCanceledOnTouchOutside(true);
                        dialog.SetCancelable(true);
                        // Opening the dialog clears the selection and hides the handle, so the
                        // list starts with nothing selected on the canvas.
                        dialog.ShowEvent += new EventHandler(delegate (object sender, EventArgs e)
                        {
                            try
                            {
                                MainActivity.HideObjectIcon();
                                selectedView = null;
                                if (handleView != null)
                                {
                                    handleView.Visibility = ViewStates.Gone;
                                    handleView.Enabled = false;
                                }
                                View.Invalidate();
                            }
                            catch { }
                        });

                        // Dismissing repeats the same clearing, so a selection made through a
                        // checkbox while the dialog was open does not outlast the dialog.
                        dialog.DismissEvent += new EventHandler(delegate (object sender, EventArgs e)
                        {
                            try
                            {
                                MainActivity.HideObjectIcon();
                                selectedView = null;
                                if (handleView != null)
                                {
                                    handleView.Visibility = ViewStates.Gone;
                                    handleView.Enabled = false;
                                }
                                View.Invalidate();
                            }
                            catch { }
                        });

                        dialog.Show();
                    }
                    catch { }
                });
            }
            catch { }
        }

        #endregion

        #region Subcategory - Object Hide Show Dialog

        /// <summary>
        /// Builds a dialog for hiding objects, in this order: Hide All / Show All buttons, an
        /// optional subcategory section, and one checkbox per object. Ticking a checkbox hides the
        /// object. Unticking it shows the object and selects it. Open and dismiss clear the
        /// selection in the same way as the lock dialog.
        /// </summary>
        public void ShowHideDialog()
        {
            try
            {
                Dialog dialog = null;
                Section sectionH = new Section();
                Section objects = new Section("Show or Hide Individual Objects");
                Section sectionSC = null;
                {
                    // All - none
                    var allH = new ButtonElement("Hide All Objects", delegate
                    {
                        try
                        {
                            ChangeObjectHide(true);
                            // Ticked means hidden, so Hide All ticks every checkbox, matching
                            // IsHidden set to 1 by ChangeObjectHide.
                            for (int i = 0; i < objects.Count; i++)
                            {
                                ((CheckboxElement)objects[i]).Value = true;
                            }
                        }
                        catch { }
                    });

                    var noneH = new ButtonElement("Show All Objects", delegate
                    {
                        try
                        {
                            ChangeObjectHide(false);
                            for (int i = 0; i < objects.Count; i++)
                            {
                                ((CheckboxElement)objects[i]).Value = false;
                            }
                        }
                        catch { }
                    });
                    sectionH.Add(allH); sectionH.Add(noneH);

                    // The subcategory section is added only when _subcategory has entries.
                    // Otherwise the root skips it.
                    if (_subcategory != null && _subcategory.Count() > 0)
                    {
                        sectionSC = new Section("Show or Hide Object Subcategories");
                        if (sectionSC != null)
                        {
                            for (int i = 0; i < _subcategory.Count(); i++)
                            {
                                // sSub is a fresh local in each pass, so each button hides or
                                // shows its own subcategory. Capturing i would use the loop's
                                // final value.
                                string sSub = _subcategory[i];
                                string sLabel = "Show or Hide " + sSub;
                                // _isfavorite is read as a parallel list. Entries beyond its
                                // length get no Favorite suffix instead of an index error.
                                if (i < _isfavorite.Count())
                                {
                                    if (_isfavorite[i] > 0)
                                        sLabel += " (Favorite)";
                                }
                                var subH = new ButtonElement(sLabel, delegate
                                {
                                    // The subcategory toggle changes model and views directly. The
                                    // checkboxes already built in the objects section keep their
                                    // earlier values.
                                    ChangeObjectHideSubCategory(sSub);
                                });
                                sectionSC.Add(subH);
                            }
                        }
                    }

                    // subs
                    View v = ((HVScrollView)View).GetChildAt(0);
                    if (v != null && v.GetType() == typeof(LayerRelativeView))
                    {
                        for (int i = 1; i < ((LayerRelativeView)v).ChildCount; i++)
                        {
                            View img = ((LayerRelativeView)v).GetChildAt(i);
                            if (img != null && img.GetType() == typeof(LayerImageView) && ((LayerImageView)img).dItem != null)
                            {

                                bool b = false;
                                if (((LayerImageView)img).dItem.IsHidden > 0) b = true;
                                var element = new CheckboxElement(((LayerImageView)img).dItem.Common, b, "", Resource.Drawable.label_normal2);
                                element.Changed += new EventHandler(delegate (object sender, EventArgs e)
                                {
                                    try
                                    {
                                        // A checkbox change marks the design as changed and not
                                        // saved.
                                        bIsDirty = true; bDidSave = false;

                                        float f = 0;
                                        if (element.Value) f = 1; else f = 0;
                                        ((LayerImageView)img).dItem.IsHidden = f;

                                        if (f == 1)
                                            ((LayerImageView)img).Visibility = ViewStates.Gone;
                                        else
                                            ((LayerImageView)img).Visibility = ViewStates.Visible;

                                        // Only an object that has just been shown is selected.
                                        // Selecting a hidden (Gone) view would place the handle
                                        // around nothing visible.
                                        if (handleView != null && f == 0)
                                        {
                                            selectedView = (LayerImageView)img;
                                            selectedView.bSelected = true;

                                            handleView.Visibility = ViewStates.Visible;
                                            handleView.Enabled = true;

                                            handleView.bSelected = true;
                                            handleView.BringToFront();

                                            handleView.Scale(((LayerImageView)img).GetX() - nGlobalHandleSize, ((LayerImageView)img).GetY() - nGlobalHandleSize, ((LayerImageView)img).Width + (nGlobalHandleSize * 2), ((LayerImageView)img).Height + (nGlobalHandleSize * 2));
                                            MainActivity.ShowObjectIcon();
                                        }
                                    }
                                    catch { }
                                });
                                objects.Add(element);
                            }
                        }
                    }

                }

                // produce our root elment
                var rootH = new RootElement("Hide - Show Objects");
                // Sections are added in display order: bulk buttons, subcategories when present,
                // then individual objects.
                if (rootH != null)
                {
                    rootH.Add(sectionH);
                    if (sectionSC != null)
                        rootH.Add(sectionSC);
                    rootH.Add(objects);
                }

                var adapter = new DialogAdapter(View.Context, rootH);
                var lv = new ListView(View.Context)
                {
                    Adapter = adapter
                };

                View.Post(() =>
                {
                    try
                    {
                        dialog = new Dialog(View.Context, Android.Resource.Style.Theme);
                        dialog.SetTitle("Hide - Show Objects");
                        dialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                        dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                        // Width follows the same density rule as the lock dialog: a third of the
                        // screen, or half on dense screens.
                        int w = Resources.DisplayMetrics.WidthPixels / 3;
                        if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) || (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
                        {
                            w = Resources.DisplayMetrics.WidthPixels;
                            w = (w / 2);
                        }
                        dialog.Window.SetLayout(w, Resources.DisplayMetrics.HeightPixels);

                        lv.SetBackgroundColor(Color.Argb(175, 200, 200, 200));

                        dialog.SetContentView(lv);
                        dialog.SetFeatureDrawableResource(WindowFeatures.LeftIcon, Resource.Drawable.eyeopen);
                        dialog.Window.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal);
                        dialog.SetCanceledOnTouchOutside(true);
                        dialog.SetCancelable(true);
                        dialog.ShowEvent += new EventHandler(delegate (object sender, EventArgs e)
                        {
                            try
                            {
                                MainActivity.HideObjectIcon();
                                selectedView = null;
                                if (handleView != null)
                                {
                                    handleView.Visibility = ViewStates.Gone;
                                    handleView.Enabled = false;
                                }
                                View.Invalidate();
                            }
                            catch { }
                        });

                        dialog.DismissEvent += new EventHandler(delegate (object sender, EventArgs e)
                        {
                            try
                            {
                                MainActivity.HideObjectIcon();
                                selectedView = null;
                                if (handleView != null)
                                {
                                    handleView.Visibility = ViewStates.Gone;
                                    handleView.Enabled = false;
                                }
                                View.Invalidate();
                            }
                            catch { }
                        });

                        dialog.Show();
                    }
                    catch { }
                });
            }
            catch { }
        }

        #endregion

        #region Object Select Dialog

        /// <summary>
        /// Lists every object as a button. Pressing one selects that object, shows the drag handle
        /// around it and shows the object icon. This dialog has no open or dismiss handlers, so the
        /// selection stays after it closes. There is no try/catch here, so exceptions reach the
        /// caller or the posted UI callback.
        /// </summary>
        public void ShowSelectDialog()
        {
            Dialog dialog = null;
            // objects
            Section section = new Section("Select Individual Objects");
            {
                View v = ((HVScrollView)View).GetChildAt(0);
                if (v != null && v.GetType() == typeof(LayerRelativeView))
                {
                    for (int i = 1; i < ((LayerRelativeView)v).ChildCount; i++)
                    {
                        View img = ((LayerRelativeView)v).GetChildAt(i);
                        if (img != null && img.GetType() == typeof(LayerImageView) && ((LayerImageView)img).dItem != null)
                        {
                            // Each button's label is the object's Common text, and its handler
                            // captures this pass's img, so it selects that object.
                            var element = new ButtonElement(((LayerImageView)img).dItem.Common, delegate
                            {
                                if (handleView != null)
                                {
                                    selectedView = (LayerImageView)img;
                                    selectedView.bSelected = true;

                                    handleView.Visibility = ViewStates.Visible;
                                    handleView.Enabled = true;

                                    handleView.bSelected = true;
                                    handleView.BringToFront();

                                    // The handle gets the same nGlobalHandleSize margin on every
                                    // side as in the other dialogs.
                                    handleView.Scale(((LayerImageView)img).GetX() - nGlobalHandleSize, ((LayerImageView)img).GetY() - nGlobalHandleSize, ((LayerImageView)img).Width + (nGlobalHandleSize * 2), ((LayerImageView)img).Height + (nGlobalHandleSize * 2));
                                    View.Invalidate();
                                    MainActivity.ShowObjectIcon();
                                }
                            });
                            section.Add(element);
                        }
                    }
                }
            }

            // produce our root elment
            var root = new RootElement("Objects");
            root.Add(section);

            var adapter = new DialogAdapter(View.Context, root);
            var lv = new ListView(View.Context)
            {
                Adapter = adapter
            };

            View.Post(() =>
            {
                dialog = new Dialog(View.Context, Android.Resource.Style.Theme);
                dialog.SetTitle("Select Object");
                dialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                // Narrower than the other dialogs: a quarter of the screen width, or 45% on dense
                // screens. A 1080 px width at density 3 gives (int)(1080 * 0.45) = 486 px.
                int w = Resources.DisplayMetrics.WidthPixels / 4;
                if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) || (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
                {
                    w = Resources.DisplayMetrics.WidthPixels;
                    w = (int)(w * .45f);
                }
                dialog.Window.SetLayout(w, Resources.DisplayMetrics.HeightPixels);

                lv.SetBackgroundColor(Color.Argb(175, 200, 200, 200));

                dialog.SetContentView(lv);
                dialog.SetFeatureDrawableResource(WindowFeatures.LeftIcon, Resource.Drawable.hand_select_icon);
                // Anchored top right instead of top center, which leaves the left side of the
                // canvas uncovered.
                dialog.Window.SetGravity(GravityFlags.Top | GravityFlags.Right);
                dialog.SetCanceledOnTouchOutside(true);
                dialog.SetCancelable(true);
                dialog.Show();
            });
        }

        #endregion
    }
}
