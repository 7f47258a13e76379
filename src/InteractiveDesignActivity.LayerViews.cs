/*
 * Handles the object layers of the interactive design screen: hit-testing overlapping images,
 * adding favourites and duplicates as new draggable image layers, and clearing the selection on
 * background touches. The activity's View is an HVScrollView whose first child is a
 * LayerRelativeView, and each design object is a LayerImageView child of that layout that carries
 * a DesignItem in dItem. Adding or duplicating an object appends a DesignItem to Model.Items, adds
 * the view, marks the design dirty and unsaved, then posts a step that selects the new view and
 * fits handleView around it. The activity's selectedView, handleView, pop, popseek and seek fields
 * are shared across these classes, so selection, handle and popup state are kept in step by
 * whichever path changed them last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Android.App;
using Android.Views;
using MonoCross.Droid;
using Android.Webkit;
using Android.OS;
using Android.Widget;
using AndroidX.Core.View;
using Android.Text;
using Android.Graphics;
using ProPresenter;
using Android.Dialog;
using Android.Util;
using StreamWriter = System.IO.StreamWriter;
using Java.Net;
using StreamReader = System.IO.StreamReader;
using Java.Lang;
using Android.Content;
using Java.IO;

// Aliases
using JavaFile = Java.IO.File;
using NetFile = System.IO.File;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        /// <summary>
        /// Finds every LayerImageView whose bounds pass the Rect.Contains test against the point
        /// (x, y) and returns true only when two or more qualify. For each match it builds an
        /// ImageElement in a "Select Object" section whose Tapped handler sets selectedView to that
        /// image; with zero or one match, or when child 0 of the scroll view is not a
        /// LayerRelativeView, it returns false.
        /// </summary>
        public bool PresentSelectListView(int x, int y)
        {
            // The scroll view hosts the layer layout as its only inspected child, index 0.
            var pView = (ViewGroup)(HVScrollView)View;
            var layerRelative = pView.GetChildAt(0);
            // GetType() equality is an exact type match, so a subclass of LayerRelativeView would
            // not be accepted here.
            if (layerRelative != null)
                if (layerRelative.GetType() == typeof(LayerRelativeView))
                {
                    var layer = (ViewGroup)((LayerRelativeView)layerRelative);
                    var iViewList = new List<LayerImageView>();
                    // The loop starts at 1, so child 0 of the layer layout is never hit-tested;
                    // the same convention is used when deselecting in OnTouchEvent.
                    for (var i = 1; i < layer.ChildCount; i++)
                    {
                        var vLayer = layer.GetChildAt(i);
                        if (vLayer != null)
                            if (vLayer.GetType() == typeof(LayerImageView))
                            {
                                // Builds the view's on-screen bounds from its translated X/Y plus
                                // its measured Width/Height, so a view moved with SetX/SetY is
                                // tested where it is drawn.
                                var trect = new Rect((int)vLayer.GetX(), (int)vLayer.GetY(), (int)vLayer.GetX() + vLayer.Width, (int)vLayer.GetY() + vLayer.Height);
                                if (trect.Contains(x, y, 2, 2))
                                {
                                    iViewList.Add((LayerImageView)vLayer);
                                }
                            }
                    }
                    // A single hit needs no chooser, so the caller gets false and handles the
                    // touch itself.
                    if (iViewList.Count < 2)
                        return false;

                    // Select view dialog
                    var secSelect = new Section { Caption = "Select Object" };
                    // The index i is used both to build the element and, through the element's
                    // Tag, to map a tap back to the same iViewList entry.
                    for (var i = 0; i < iViewList.Count; i++)
                    {
                        var iImg = new ImageElement(iViewList[i], 0, 0, i);
                        // The delegate reads the Tag from the captured iImg at tap time and casts
                        // it to int to pick the image.
                        iImg.Tapped += delegate { selectedView = iViewList[(int)iImg.Tag]; };
                        secSelect.Add(iImg);
                    }
                    var selectRoot = new RootElement("Select Object") { new List<Section> { secSelect } };
                    return true;
                }
            return false;
        }
        /// <summary>
        /// Intentionally empty: the layer views are built and changed directly by the methods in
        /// this class rather than from a render pass.
        /// </summary>
        public override void Render()
        {
        }

        /// <summary>
        /// This shadow provides a solid shadow while dragging the view.
        /// The platform implementation provides a translucent shadow,
        /// which doesn't make a lot of sense for all images
        /// </summary>
        public class SolidShadow : View.DragShadowBuilder
        {
            /// <summary>
            /// Width and height are captured once at construction, so the shadow keeps the view's
            /// size at the moment the drag started even if the view is resized during the drag.
            /// </summary>
            private readonly float width;
            private readonly float height;
            private readonly Paint paint;

            /// <summary>
            /// The Paint uses Fill style with the given color so the rectangle drawn under the view
            /// is opaque.
            /// </summary>
            public SolidShadow(View view, Color color) : base(view)
            {
                width = view.Width;
                height = view.Height;

                paint = new Paint();
                paint.Color = color;
                paint.SetStyle(Paint.Style.Fill);
            }

            /// <summary>
            /// Draw order matters: the base shadow first, then the solid rectangle over it, then
            /// the view itself on top, so the dragged image is seen over a filled backdrop rather
            /// than over the translucent platform shadow.
            /// </summary>
            public override void OnDrawShadow(Canvas canvas)
            {
                base.OnDrawShadow(canvas);
                canvas.DrawRect(0, 0, width, height, paint);
                View.Draw(canvas);
            }
        }


        /// <summary>
        /// The layout that holds all design layers; it keeps a reference to the owning activity so
        /// it can update the shared model, selection and handle when objects are added, duplicated
        /// or deselected.
        /// </summary>
        class LayerRelativeView : RelativeLayout
        {
            private InteractiveDesignActivity _ida;

            public LayerRelativeView(Context context, InteractiveDesignActivity ida)
                : base(context)
            {
                _ida = ida;
            }

            /// <summary>
            /// Adds the favourite that matches Product p as a new layer dropped at screen point
            /// (fX, fY). A favourite matches when ImageDirectory, ImageFileName and p.Name against
            /// Common are all equal; only the first match is used. The image is copied into the
            /// design's BaseDirectory as PNG, the media scanner is told about it, a sized
            /// LayerImageView and DesignItem are created, and the new view is then selected. Any
            /// exception is swallowed, so a failure leaves whatever steps already ran in place.
            /// </summary>
            public void AddGalleryObject(float fX, float fY, Product p)
            {
                // Confirm that proper gallery item was selected
                try
                {
                    // What was selected?
                    if (p != null)
                    {
                        // Without a favourites model there is nothing to match against, so the
                        // drop is ignored.
                        if (App.ModelFavorites == null)
                            return;
                        for (int i = 0; i < App.ModelFavorites.Items.Count(); i++)
                        {
                            // Ensure we use the correct object (selection should match)
                            if (p.ImageDirectory == App.ModelFavorites.Items[i].ImageDirectory &&
                                p.ImageFileName == App.ModelFavorites.Items[i].ImageFileName &&
                                p.Name == App.ModelFavorites.Items[i].Common)
                            {
                                // Valid: hook existing design image to new layer

                                var bmp1 = (Bitmap)null;
                                // path1 is the favourite's own image; if it is missing, bmp1 stays
                                // null and no layer is added, though the loop still stops at this
                                // match.
                                var path1 = System.IO.Path.Combine(App.ModelFavorites.Items[i].ImageDirectory, App.ModelFavorites.Items[i].ImageFileName);
                                if (NetFile.Exists(path1))
                                {
                                    // Loaded at its native size (the two zero arguments), so
                                    // bmp1.Width and bmp1.Height below are the image's real pixel
                                    // size used for the default layer size.
                                    bmp1 = GraphicsUtility.GetBitmapFromFile(path1, 0, 0, false);
                                    // path2 places the same file name under the design's
                                    // BaseDirectory; combining with a file name that contains
                                    // subfolders is why the directory of path2, not BaseDirectory
                                    // itself, is created.
                                    var path2 = System.IO.Path.Combine(_ida.Model.BaseDirectory, App.ModelFavorites.Items[i].ImageFileName);
                                    var path3 = System.IO.Path.GetDirectoryName(path2);
                                    // Copy to user data, we MUST have a copy of image in user data folder
                                    if (!Directory.Exists(path3))
                                        Directory.CreateDirectory(path3);

                                    // An existing copy is deleted only when a fresh bitmap is
                                    // available to replace it, so a failed decode never removes
                                    // the previous copy.
                                    System.Threading.Thread.Sleep(1);
                                    if (NetFile.Exists(path2) && bmp1 != null)
                                        NetFile.Delete(path2);

                                    System.Threading.Thread.Sleep(1);
                                    if (bmp1 != null)
                                    {
                                        // FileMode.Create truncates or creates path2, and the
                                        // bitmap is re-encoded as PNG at quality 100 rather than
                                        // copied byte for byte.
                                        var fs = new FileStream(path2, FileMode.Create, FileAccess.Write);
                                        if (fs != null)
                                        {
                                            try
                                            {
                                                bmp1.Compress(Bitmap.CompressFormat.Png, 100, fs);
                                            }
                                            finally
                                            {
                                                // Close in the finally block ensures the stream is
                                                // released even if Compress throws; the Dispose
                                                // after it runs only on the non-throwing path.
                                                fs.Close();
                                            }
                                            fs.Dispose();
                                            fs = null;
                                        }
                                        else
                                        {
                                            if (NetFile.Exists(path2))
                                                NetFile.Delete(path2);
                                            System.Threading.Thread.Sleep(1);
                                            if (!NetFile.Exists(path2))
                                                NetFile.Copy(path1, path2, true);
                                        }
                                        // Falls back to a raw file copy when the PNG write left no
                                        // file at path2, with overwrite set so a partial file
                                        // cannot block the copy.
                                        if (!NetFile.Exists(path2))
                                            NetFile.Copy(path1, path2, true);

                                    }
                                    // Update gallery 
                                    if (NetFile.Exists(path2))
                                    {
                                        // The scan broadcast needs a context; with no last context
                                        // the file is still saved but not announced to the media
                                        // scanner.
                                        if (App._lastcontext != null)
                                        {
                                            var uri = Android.Net.Uri.FromFile(new Java.IO.File(path2));
                                            var intent = new Intent(Intent.ActionMediaScannerScanFile, uri);
                                            App._lastcontext.SendBroadcast(intent);
                                        }
                                    }
                                }
                                // The layer is added only when a bitmap was decoded, so a missing
                                // or undecodable favourite image adds nothing to the model or the
                                // screen.
                                if (bmp1 != null)
                                {
                                    // Marks the design as changed and clears the static saved flag
                                    // so a later save step treats it as unsaved.
                                    _ida.bIsDirty = true;
                                    InteractiveDesignActivity.bDidSave = false;
                                    var iView = new LayerImageView(_ida.View.Context, _ida);
                                    iView.SetAdjustViewBounds(true);
                                    iView.SetScaleType(ImageView.ScaleType.FitXy);
                                    iView.SetBackgroundColor(Color.Transparent);

                                    // Default to 200px for each direction
                                    float newWidth = (bmp1.Width) * 0.5f;
                                    // The default size is half the bitmap, then grown so neither
                                    // side is under 200 px. Example: 300x600 gives 150x300; the
                                    // width is short, so the factor 200/300 rounds to 0.667 and
                                    // the layer becomes 200x400. A 1000x1000 image stays 500x500.
                                    float newHeight = (bmp1.Height) * 0.5f;
                                    float minSize = 200f;
                                    // Get percentage reduced or increased from 200px
                                    if (newHeight < minSize && bmp1.Height > 0)
                                    {

                                        // The factor is taken from the real bitmap height, not the
                                        // halved one, and scales both sides so the aspect ratio is
                                        // kept. Example: 100x50 halves to 50x25; 200/50 = 4 gives
                                        // 400x200, after which the width check does not fire.
                                        float newPerc = minSize / bmp1.Height;
                                        // Rounding the factor to three decimals before multiplying
                                        // keeps the result predictable; sizes are then rounded to
                                        // whole pixels.
                                        newPerc = (float)System.Math.Round(newPerc, 3, MidpointRounding.ToEven);
                                        newWidth = (float)System.Math.Round(newPerc * bmp1.Width);
                                        newHeight = (float)System.Math.Round(newPerc * bmp1.Height);
                                    }
                                    // This second check uses the possibly updated newWidth, so an
                                    // image that passed the height check can still be enlarged
                                    // again for width.
                                    if (newWidth < minSize && bmp1.Width > 0)
                                    {

                                        float newPerc = minSize / bmp1.Width;
                                        newPerc = (float)System.Math.Round(newPerc, 3, MidpointRounding.ToEven);
                                        newWidth = (float)System.Math.Round(newPerc * bmp1.Width);
                                        newHeight = (float)System.Math.Round(newPerc * bmp1.Height);
                                    }

                                    // Drop object to touch
                                    float mX = ((HVScrollView)_ida.View).ScrollX;
                                    // The touch point is in visible screen coordinates, so the
                                    // scroll offset is added to reach content coordinates.
                                    float mY = ((HVScrollView)_ida.View).ScrollY;
                                    // Update origin
                                    fX += mX;
                                    fY += mY;
                                    // Adjust drop point based on zoom factor
                                    fX *= (1.0f / _ida.fLastZoomFactor);
                                    // Dividing by the last zoom factor maps into unzoomed layer
                                    // coordinates. Example: touch x 100, scroll 300, zoom 2 gives
                                    // (100 + 300) / 2 = 200.
                                    fY *= (1.0f / _ida.fLastZoomFactor);
                                    // Assign image
                                    iView.SetImageBitmap(bmp1);
                                    iView.LayoutParameters = new RelativeLayout.LayoutParams((int)newWidth, (int)newHeight);
                                    // The view's left/top is shifted by half its size so the image
                                    // is centred on the drop point; note that dsTemp.Position
                                    // below stores the centre point itself, not this left/top.
                                    iView.SetX(fX - (newWidth / 2f));
                                    iView.SetY(fY - (newHeight / 2f));
                                    // The drawing cache is enabled so GetDrawingCache can return a
                                    // bitmap of this view later.
                                    iView.DrawingCacheEnabled = true;

                                    // Add layerdata
                                    DesignItem dsTemp = (DesignItem)App.ModelFavorites.Items[i].Clone();
                                    // dsTemp is the entry stored in the model; the flags are reset
                                    // so the new layer starts visible, unlocked and not a pattern,
                                    // and ImageDirectory is pointed at the design's copy made
                                    // above.
                                    dsTemp.Size = new System.Drawing.SizeF(newWidth, newHeight);
                                    dsTemp.Position = new System.Drawing.PointF(fX, fY);
                                    dsTemp.IsHidden = 0f;
                                    dsTemp.IsLocked = 0f;
                                    dsTemp.IsPattern = 0f;
                                    dsTemp.Width = newWidth;
                                    dsTemp.Height = newHeight;
                                    dsTemp.ImageDirectory = _ida.Model.BaseDirectory;
                                    _ida.Model.Items.Add(dsTemp);
                                    // The view gets its own Clone of dsTemp, and the size,
                                    // position, directory and favourite's descriptive fields are
                                    // assigned onto that clone explicitly after cloning.
                                    iView.dItem = dsTemp.Clone() as DesignItem;
                                    iView.dItem.Size = dsTemp.Size;
                                    iView.dItem.Position = dsTemp.Position;
                                    iView.dItem.Width = dsTemp.Width;
                                    iView.dItem.Height = dsTemp.Height;
                                    iView.dItem.ImageDirectory = _ida.Model.BaseDirectory;
                                    iView.dItem.ImageFileName = App.ModelFavorites.Items[i].ImageFileName;
                                    iView.dItem.Common = App.ModelFavorites.Items[i].Common;
                                    iView.dItem.Name = App.ModelFavorites.Items[i].Name;
                                    iView.dItem.ObjectID = App.ModelFavorites.Items[i].ObjectID;
                                    iView.dItem.PictureIndex = App.ModelFavorites.Items[i].PictureIndex;
                                    iView.dItem.Botanical = App.ModelFavorites.Items[i].Botanical;
                                    iView.dItem.Spanish = App.ModelFavorites.Items[i].Spanish;
                                    iView.dItem.Type = App.ModelFavorites.Items[i].Type;

                                    // Insert after StandStill-layer (if applicable)
                                    var g = ((HVScrollView)_ida.View).GetChildAt(0);
                                    // Added through the scroll view's child 0 rather than through
                                    // this instance, and only when that child is a
                                    // LayerRelativeView; the new view goes after existing children
                                    // so it draws on top.
                                    if (g != null)
                                        if (g.GetType() == typeof(LayerRelativeView))
                                            ((LayerRelativeView)g).AddView(iView);

                                    // Requests a collection on both the managed and the Java side
                                    // after creating a large bitmap.
                                    GC.Collect(1);
                                    JavaSystem.Gc();

                                    // Show object as selected
                                    if (_ida.handleView != null)
                                        _ida.View.Post(() =>
                                        {
                                            try
                                            {
                                                _ida.selectedView = iView;
                                                _ida.selectedView.bSelected = true;
                                                _ida.handleView.Visibility = ViewStates.Visible;
                                                _ida.handleView.Enabled = true;
                                                _ida.handleView.bSelected = true;
                                                _ida.handleView.BringToFront();
                                                var newSize = _ida.nGlobalHandleSize;
                                                // The handle encloses the view with a margin of
                                                // nGlobalHandleSize on every side. Example: a view
                                                // at (100, 50) of 200x300 with size 40 gives a
                                                // handle at (60, 10) of 280x380.
                                                _ida.handleView.Scale(iView.GetX() - newSize, iView.GetY() - newSize, iView.Width + (newSize * 2), iView.Height + (newSize * 2));
                                                _ida.View.Invalidate();
                                                // Show object icon
                                                MainActivity.ShowObjectIcon();

                                            }
                                            catch
                                            {
                                            }
                                        });

                                }
                                // Stops at the first matching favourite whether or not a layer was
                                // added.
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Copies the selected layer into a new layer offset by 20 on both axes, reusing the
            /// same image file. The model entry is found by matching ImageDirectory and
            /// ImageFileName, so when several entries share one image the first in Model.Items is
            /// used as the template. Flip and rotation state are carried across, the new view
            /// becomes the selection, and any exception is swallowed.
            /// </summary>
            public void DuplicateObject()
            {
                // Make a copy of the selected object
                try
                {
                    if (_ida.selectedView != null)
                    {
                        for (int i = 0; i < _ida.Model.Items.Count(); i++)
                        {
                            // Ensure we use the correct object (selection should match)
                            if (_ida.selectedView.dItem.ImageDirectory == _ida.Model.Items[i].ImageDirectory &&
                                _ida.selectedView.dItem.ImageFileName == _ida.Model.Items[i].ImageFileName)
                            {
                                // Valid: hook existing design image to new layer & duplicate
                                var bmp = (Bitmap)null;
                                // The bitmap is decoded at the selected view's current pixel size,
                                // so the copy matches what is on screen rather than the stored
                                // item size.
                                if (NetFile.Exists(System.IO.Path.Combine(_ida.Model.Items[i].ImageDirectory, _ida.Model.Items[i].ImageFileName)))
                                {
                                    // Don't resize since cosmetic object may have slightly dif size from resized list
                                    bmp = GraphicsUtility.GetBitmapFromFile(System.IO.Path.Combine(_ida.Model.Items[i].ImageDirectory, _ida.Model.Items[i].ImageFileName), _ida.selectedView.Width, _ida.selectedView.Height, false);
                                }
                                if (bmp != null)
                                {
                                    _ida.bIsDirty = true;
                                    InteractiveDesignActivity.bDidSave = false;
                                    var iView = new LayerImageView(_ida.View.Context, _ida);

                                    iView.SetAdjustViewBounds(true);
                                    iView.SetScaleType(ImageView.ScaleType.FitXy);
                                    iView.SetBackgroundColor(Color.Transparent);

                                    // Confirm existing object is flipped or rotated
                                    if (_ida.selectedView.dItem.Angle == -1)
                                    {
                                        bool bFlipH = false;
                                        // Var2 on the selected view's item is toggled between "R"
                                        // and "F" as a side effect, so duplicating a flipped
                                        // object also changes the original's Var2; bFlipH is true
                                        // only when Var2 was "R" before the toggle.
                                        if (_ida.selectedView.dItem.Var2 == "R")
                                        {
                                            bFlipH = true;
                                            _ida.selectedView.dItem.Var2 = "F";
                                        }
                                        else
                                            _ida.selectedView.dItem.Var2 = "R";
                                        var cpy = GraphicsUtility.MirrorImage(bmp, bmp.Width, bmp.Height, bFlipH);
                                        // The original bitmap is released only when mirroring
                                        // produced a result, so if MirrorImage returns null the
                                        // unmirrored bmp is kept and used.
                                        if (bmp != null && cpy != null)
                                        {
                                            bmp.Recycle();
                                            bmp.Dispose();
                                            bmp = null;
                                            if (cpy != null)
                                            {
                                                // The mirrored image is copied into a mutable
                                                // ARGB_4444 bitmap, which uses less memory per pixel
                                                // than ARGB_8888.
                                                bmp = cpy.Copy(Bitmap.Config.Argb4444, true);
                                            }
                                        }
                                    }
                                    // Assign image
                                    iView.SetImageBitmap(bmp);
                                    // The copy takes the selected view's current on-screen width
                                    // and height, not the model item's stored size.
                                    iView.LayoutParameters = new RelativeLayout.LayoutParams(_ida.selectedView.Width, _ida.selectedView.Height);
                                    // Offset 20pt from original object, does not currently
                                    // verify offset is out of bounds
                                    iView.SetX(_ida.selectedView.GetX() + 20);
                                    iView.SetY(_ida.selectedView.GetY() + 20);
                                    iView.DrawingCacheEnabled = true;

                                    // Add layerdata
                                    var dsTemp = _ida.Model.Items[i].Clone() as DesignItem;
                                    // The stored size, position and width/height come from the
                                    // selected view as drawn, while all other fields come from the
                                    // cloned model entry; unlike AddGalleryObject, Position here
                                    // is the view's left/top plus 20.
                                    dsTemp.Size = new System.Drawing.SizeF((float)_ida.selectedView.Width, (float)_ida.selectedView.Height);
                                    dsTemp.Position = new System.Drawing.PointF(_ida.selectedView.GetX() + 20, _ida.selectedView.GetY() + 20);
                                    dsTemp.IsHidden = 0f;
                                    dsTemp.IsLocked = 0f;
                                    dsTemp.IsPattern = 0f;
                                    dsTemp.Width = (float)_ida.selectedView.Width;
                                    dsTemp.Height = (float)_ida.selectedView.Height;
                                    _ida.Model.Items.Add(dsTemp);
                                    iView.dItem = dsTemp.Clone() as DesignItem;
                                    iView.dItem.Size = dsTemp.Size;
                                    iView.dItem.Position = dsTemp.Position;
                                    iView.dItem.Width = dsTemp.Width;
                                    iView.dItem.Height = dsTemp.Height;
                                    // Confirm existing object is flipped or rotated
                                    iView.dItem.Angle = _ida.selectedView.dItem.Angle;
                                    // The new view is flipped when the source is marked flipped by
                                    // Angle -1 or by Var1 equal to 1.
                                    if (_ida.selectedView.dItem.Angle == -1 || _ida.selectedView.dItem.Var1 == 1)
                                        _ida.FlipImageView(iView, false, false);
                                    // Only angles strictly between 0 and 360 are applied as view
                                    // rotation; 0, 360 and the -1 flip marker leave Rotation
                                    // unchanged.
                                    if (iView.dItem.Angle > 0 && iView.dItem.Angle < 360)
                                        iView.Rotation = iView.dItem.Angle;

                                    // Descriptive fields are taken from the matched model entry,
                                    // not from the selected view's dItem.
                                    iView.dItem.ImageDirectory = _ida.Model.Items[i].ImageDirectory;
                                    iView.dItem.ImageFileName = _ida.Model.Items[i].ImageFileName;
                                    iView.dItem.Common = _ida.Model.Items[i].Common;
                                    iView.dItem.Name = _ida.Model.Items[i].Name;
                                    iView.dItem.ObjectID = _ida.Model.Items[i].ObjectID;
                                    iView.dItem.PictureIndex = _ida.Model.Items[i].PictureIndex;
                                    iView.dItem.Botanical = _ida.Model.Items[i].Botanical;
                                    iView.dItem.Spanish = _ida.Model.Items[i].Spanish;
                                    iView.dItem.Type = _ida.Model.Items[i].Type;

                                    // Insert after StandStill-layer (if applicable)
                                    var g = ((HVScrollView)_ida.View).GetChildAt(0);
                                    // Same insertion path as AddGalleryObject: through the scroll
                                    // view's child 0, appended on top of the existing layers.
                                    if (g != null)
                                        if (g.GetType() == typeof(LayerRelativeView))
                                            ((LayerRelativeView)g).AddView(iView);

                                    GC.Collect(1);
                                    JavaSystem.Gc();

                                    // Show object as selected
                                    if (_ida.handleView != null)
                                        _ida.View.Post(() =>
                                        {
                                            try
                                            {
                                                _ida.selectedView = iView;
                                                _ida.selectedView.bSelected = true;
                                                _ida.handleView.Visibility = ViewStates.Visible;
                                                _ida.handleView.Enabled = true;
                                                _ida.handleView.bSelected = true;
                                                _ida.handleView.BringToFront();
                                                var newSize = _ida.nGlobalHandleSize;
                                                _ida.handleView.Scale(iView.GetX() - newSize, iView.GetY() - newSize, iView.Width + (newSize * 2), iView.Height + (newSize * 2));
                                                _ida.View.Invalidate();
                                                // Show object icon
                                                MainActivity.ShowObjectIcon();

                                            }
                                            catch
                                            {
                                            }
                                        });

                                }
                                // Only the first model entry with the same image is duplicated.
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Re-attaches a previously detached view at index without a new layout request. Index
            /// may equal ChildCount, meaning append; a null child, a negative index or one past the
            /// end is ignored, and exceptions are swallowed.
            /// </summary>
            public void AttachView(View child, int index, ViewGroup.LayoutParams @params)
            {
                try
                {
                    if (child != null)
                        if (index >= 0)
                            if (!(index > ChildCount))
                                this.AttachViewToParent(child, index, @params);
                }
                catch
                {
                }
            }
            /// <summary>
            /// Detaches the child at index without removing it from the layout's bookkeeping as
            /// RemoveView would; an index outside 0..ChildCount-1 or an empty layout does nothing,
            /// and exceptions are swallowed.
            /// </summary>
            public void DetachView(int index)
            {
                try
                {
                    if (index >= 0)
                        if (ChildCount > 0)
                            if (index < ChildCount)
                                this.DetachViewFromParent(index);
                }
                catch
                {
                }
            }
            /// <summary>
            /// Frees bitmap resources of image children before the layout leaves the window, then
            /// always calls the base implementation, even if cleanup threw.
            /// </summary>
            protected override void OnDetachedFromWindow()
            {

                try
                {
                    // cleanup ImageView resources
                    for (int i = 0; i < this.ChildCount; i++)
                    {
                        var vChild = this.GetChildAt(i);
                        if (vChild != null)
                            if (vChild.GetType() == typeof(ImageView))
                                {
                                    // The drawing cache bitmap is recycled only if it exists and
                                    // has not already been recycled, since recycling twice is an
                                    // error.
                                    var bBmp = ((ImageView)vChild).GetDrawingCache(false);
                                    if (bBmp != null)
                                    {
                                        if (!bBmp.IsRecycled)
                                        {
                                            bBmp.Recycle();
                                            bBmp.Dispose();
                                            bBmp = null;
                                        }
                                    }
                                    if (((ImageView)vChild).Drawable != null)
                                    {
                                        ((ImageView)vChild).Drawable.Dispose();
                                        ((ImageView)vChild).DestroyDrawingCache();
                                    }
                                    // Help clean up the memory
                                    GC.Collect(1);
                                    // Collection is requested once per matching child, on both the
                                    // managed and the Java side.
                                    JavaSystem.Gc();
                                }
                    }

                }
                catch
                {
                }
                // call parent after
                base.OnDetachedFromWindow();
            }

            /// <summary>
            /// A touch on the layout background clears the whole selection: every LayerImageView
            /// from index 1 is deselected and redrawn, the object icon and handle are hidden, and
            /// the move and pointer flags are reset before the event goes to RelativeLayout.
            /// </summary>
            public override bool OnTouchEvent(MotionEvent e)
            {
                // In pattern mode touches trace the pattern and the current selection is kept.
                if (_ida.bPatternMode)
                    return _ida.PatternTouch(this, e);

                // Deselect any Selected view
                for (int i = 1; i < this.ChildCount; i++)
                {
                    var vSel = this.GetChildAt(i);
                    if (vSel != null)
                        if (vSel.GetType() == typeof(LayerImageView))
                        {
                            ((LayerImageView)vSel).bSelected = false;
                            // Invalidate forces each view to redraw so its selected appearance
                            // disappears right away.
                            vSel.Invalidate();
                        }
                }

                MainActivity.HideObjectIcon();
                _ida.selectedView = null;
                if (_ida.handleView != null)
                {
                    // Gone rather than Invisible, so the handle takes no layout space and, through
                    // OnVisibilityChanged, dismisses the tool popups.
                    _ida.handleView.Visibility = ViewStates.Gone;
                    _ida.handleView.Enabled = false;
                }
                _ida.bIsMoving = false;
                _ida.bPointerDown = false;
                return base.OnTouchEvent(e);
            }

        }

        public partial class LayerImageView : ImageView
        {
            #region Variables

            // Object attributes
            private Android.Content.Context _context;
            /// <summary>
            /// The owning activity, used for shared selection, handle, popups, model and dirty
            /// flags; only the two-argument constructor sets it.
            /// </summary>
            private InteractiveDesignActivity _ida;

            // Object location
            private float touchX;
            /// <summary>
            /// Last touch point and drag offset used while moving the view.
            /// </summary>
            private float touchY;
            private float deltaX;
            private float deltaY;
            private int saveRight;
            /// <summary>
            /// Saved bounds and position from before a change, kept for restoring or comparing
            /// after a drag or resize.
            /// </summary>
            private int saveBottom;
            private int saveTop;
            private int saveLeft;
            private float saveX;
            private float saveY;

            /// <summary>
            /// Fixed alternative handle sizes in pixels.
            /// </summary>
            private const int MEDIUM_HANDLE_SIZE = 30;
            private const int SMALL_HANDLE_SIZE = 20;
            /// <summary>
            /// Padding value in pixels used with the handles.
            /// </summary>
            private const float fPad = 0.5f;
            /// <summary>
            /// Click count and timing fields are public so touch code elsewhere can detect repeated
            /// taps from their timing.
            /// </summary>
            public int clickCount = 0;
            public long startTime = 0;
            public long duration = 0;
            /// <summary>
            /// A handle view that can be tied to this view; null until assigned.
            /// </summary>
            public LayerImageView _DThandleView = null;

            // Handle coordinate
            private bool bULHit = false;
            /// <summary>
            /// Which corner handle (upper-left, upper-right, lower-right, lower-left) the current
            /// touch started on.
            /// </summary>
            private bool bURHit = false;
            private bool bLRHit = false;
            private bool bLLHit = false;

            // Object Attributes
            public bool bSelected = false;
            /// <summary>
            /// The design data behind this layer; null until AddGalleryObject or DuplicateObject
            /// assigns it.
            /// </summary>
            public DesignItem dItem = null;
            /// <summary>
            /// Both start at 40 but the activity constructor replaces them with the activity's
            /// global handle size.
            /// </summary>
            public int DEFAULT_HANDLE_SIZE = 40;
            int nHandleSize = 40;
            #endregion
            #region LayerImageView constructors
            /// <summary>
            /// Takes the handle size from the activity so every layer uses the same size as
            /// handleView.
            /// </summary>
            public LayerImageView(Android.Content.Context context, InteractiveDesignActivity ida)
                : base(context)
            {
                _context = context;
                _ida = ida;
                // Assign selection handle size
                DEFAULT_HANDLE_SIZE = ida.nGlobalHandleSize;
                nHandleSize = DEFAULT_HANDLE_SIZE;
            }
            /// <summary>
            /// Framework constructors used for XML inflation and JNI wrapping; they keep the field
            /// initialisers and do not set the activity reference.
            /// </summary>
            public LayerImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
            public LayerImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
            public LayerImageView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
            #endregion

            /// <summary>
            /// Resizes and moves the view in one step by replacing its layout parameters, then
            /// marks the design dirty and unsaved. Used to wrap handleView around a selection and
            /// for resizing.
            /// </summary>
            public void Scale(float x, float y, int width, int height)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(width, height);
                SetX(x);
                SetY(y);
                _ida.bIsDirty = true;
                // bDidSave is the outer activity's static flag, reachable here because this class
                // is nested inside it.
                bDidSave = false;
            }
            /// <summary>
            /// On explicit disposal, the popups are dismissed only when this view is the current
            /// selection or the handle, so disposing other layers leaves open tools alone.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    if (this == _ida.selectedView || this == _ida.handleView)
                        DismissTools();
                base.Dispose(disposing);
            }
            /// <summary>
            /// Any view becoming Gone dismisses the tools, but Invisible does so only for the
            /// selected view or the handle.
            /// </summary>
            protected override void OnVisibilityChanged(View changedView, [Android.Runtime.GeneratedEnum] ViewStates visibility)
            {
                if (visibility == ViewStates.Gone || (visibility == ViewStates.Invisible &&
                    (this == _ida.selectedView || this == _ida.handleView)))
                    DismissTools();
                base.OnVisibilityChanged(changedView, visibility);
            }

            /// <summary>
            /// Hides the editing popups when pop exists: a showing pop or popseek is shrunk to 1x1
            /// at (0, 0) with Update, and the seek bar is hidden and loses focus along with
            /// popseek's content. Nothing is done if pop is null, and exceptions are swallowed.
            /// </summary>
            public void DismissTools()
            {
                try
                {
                    if (_ida.pop != null)
                    {
                        if (_ida.pop != null && _ida.pop.IsShowing && _ida.View != null)
                        {
                            // Update keeps the popup window open but shrinks it to one pixel.
                            _ida.pop.Update(0, 0, 1, 1);
                        }
                        if (_ida.popseek != null && _ida.View != null)
                        {
                            // The seek bar is hidden whenever popseek exists, even if it is not
                            // showing.
                            _ida.seek.Visibility = ViewStates.Gone;
                            _ida.seek.ClearFocus();
                            _ida.popseek.ContentView.ClearFocus();
                        }
                        if (_ida.popseek != null && _ida.popseek.IsShowing && _ida.View != null)
                        {
                            _ida.popseek.Update(0, 0, 1, 1);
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
