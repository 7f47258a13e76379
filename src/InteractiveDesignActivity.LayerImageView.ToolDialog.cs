/*
 * Builds and shows a vertical popup toolbar of design actions, a hidden rotation seek bar, and an
 * information dialog for the currently selected design item. ShowToolDialog posts its work to the
 * owning view's message queue. If a popup with content already exists it only moves, resizes and
 * re-shows it. Otherwise it builds eight icon rows, wraps them in a new PopupWindow kept on
 * _ida.pop, and creates the seek bar and its popup once, keeping them on _ida. Most icons toast a
 * label and pass an ActionType to OnContextItemClick, the info icon opens ShowObjectInfoDialog,
 * and seek bar progress becomes the selected item's angle.
 */
using System;
using System.Runtime;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using MonoCross.Droid;
using TelnoBex.Services;
using ProPresenter;
using Android.Dialog;
using ActionType = ProLandscapeHome.ActionType;

namespace TelnoBex.Droid
{
	public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
	{
		public partial class LayerImageView : ImageView
		{
			/// <summary>
			/// Popup pinned submenu for design tool actions.
			/// </summary>
			public void ShowToolDialog()
			{
				// Both guards return silently, so nothing is shown when the owning wrapper or its
				// view is missing.
				if (_ida == null)
					return;
				if (_ida.View == null)
					return;
				// Post queues the work on the view's UI message queue instead of running it
				// inline; the surrounding catch swallows any failure, which can leave the popup
				// unbuilt or partly built.
				_ida.View.Post(() =>
					{
						try
						{
							int topOffset = 0;
							// The platform's status_bar_height dimension is looked up by name;
							// when it isn't found the id is 0 and the offset stays 0.
							int sbResId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
							if (sbResId > 0)
							{
								topOffset = Resources.GetDimensionPixelSize(sbResId);
							}
							// The popup's top edge sits just below the status bar and the legacy
							// bar; for example a 72 px status bar and a 150 px bar give topPopY =
							// 222.
							int topPopY = MainActivity._legacybar.Height + topOffset;

							// Each toolbar item is a square one twelfth of the view height; with
							// nViewHeight 1920 that gives 160 px, a margin of 10 px, and a popup
							// width of 170 px.
							int dlgitem_height = (int)(MainActivity.nViewHeight / 12f);
							int dlgitem_margin = (int)(dlgitem_height * 0.0625f);
							int width = dlgitem_height + dlgitem_margin;
							// Reuse path: when a popup with content exists, the icon list and seek
							// bar are not rebuilt, only repositioned and shown.
							if (_ida.pop != null && _ida.pop.ContentView != null && _ida.View != null)
							{
								// The height is the view height minus the ad height, so the
								// toolbar ends above the ad area; passing false makes Update skip
								// a popup that isn't currently showing.
								_ida.pop.Update(0, topPopY, width, MainActivity.nViewHeight - App.nAdViewHeight, false);
								// PopupWindow ignores ShowAtLocation while already showing, so
								// this call only has an effect after the popup was dismissed.
								_ida.pop.ShowAtLocation(_ida.View, GravityFlags.NoGravity, 0, topPopY);
							}
							else
							{
								// A popup without content is dismissed, disposed and cleared so
								// that a fresh one is built below.
								if (_ida.pop != null)
								{
									_ida.pop.Dismiss();
									_ida.pop.Dispose();
									_ida.pop = null;
								}
								#region Item 0: reverse Z order (move forward)
								// All eight items share one section, and the order of the Add
								// calls further down sets their top-to-bottom order in the list.
								Android.Dialog.Section section = new Android.Dialog.Section();
								ImageView imgViewReverseZ = new ImageView(_context);
								imgViewReverseZ.SetImageResource(Resource.Drawable.ic_design_reverse_z);
								// Each icon is a square of dlgitem_height on both sides; the null
								// last argument is passed as it stands.
								ImageElement imgReverseZ = new ImageElement(imgViewReverseZ, dlgitem_height, dlgitem_height, null);
								imgReverseZ.Click += (s, e) =>
								{
									try
									{
										// The shared toast field _t is cancelled first so rapid
										// taps replace the message instead of queuing several.
										if (_t != null) _t.Cancel();
										_t = Toast.MakeText(_context, "Move Object Forward", ToastLength.Short);
										_t.Show();
										if (_ida != null && _ida.View != null)
										{
											// GetType() is an exact match, so a subclass of
											// HVScrollView fails the check; the action is applied
											// through the scroll view's first child, and only when
											// it is exactly a LayerRelativeView.
											if (_ida.View.GetType() == typeof(HVScrollView) && ((HVScrollView)_ida.View).ChildCount > 0)
											{
												View firstLayout = ((HVScrollView)_ida.View).GetChildAt(0);
												if (firstLayout != null && firstLayout.GetType() == typeof(LayerRelativeView))
												{
													OnContextItemClick((LayerRelativeView)firstLayout, (int)ActionType.MoveForward);
												}
											}
										}
									}
									catch
									{ }
								};
								#endregion
								#region Item 1: small Z order (move backward)
								ImageView imgViewSmallerZ = new ImageView(_context);
								imgViewSmallerZ.SetImageResource(Resource.Drawable.ic_design_smaller_z);
								ImageElement imgSmallerZ = new ImageElement(imgViewSmallerZ, dlgitem_height, dlgitem_height, null);
								// Follows the same pattern as the move-forward item; only the
								// toast text and the ActionType passed on differ.
								imgSmallerZ.Click += (s, e) =>
								{
									try
									{
										if (_t != null) _t.Cancel();
										_t = Toast.MakeText(_context, "Move Object Backward", ToastLength.Short);
										_t.Show();
										if (_ida != null && _ida.View != null)
										{
											if (_ida.View.GetType() == typeof(HVScrollView) && ((HVScrollView)_ida.View).ChildCount > 0)
											{
												View firstLayout = ((HVScrollView)_ida.View).GetChildAt(0);
												if (firstLayout != null && firstLayout.GetType() == typeof(LayerRelativeView))
												{
													OnContextItemClick((LayerRelativeView)firstLayout, (int)ActionType.MoveBackward);
												}
											}
										}
									}
									catch
									{ }
								};
								#endregion
								#region Item 2: duplicate
								ImageView imgViewDuplicate = new ImageView(_context);
								imgViewDuplicate.SetImageResource(Resource.Drawable.ic_design_duplicate);
								ImageElement imgDuplicate = new ImageElement(imgViewDuplicate, dlgitem_height, dlgitem_height, null);
								// Same toast-then-dispatch pattern, passing ActionType.Duplicate.
								imgDuplicate.Click += (s, e) =>
								{
									try
									{
										if (_t != null) _t.Cancel();
										_t = Toast.MakeText(_context, "Duplicate Object", ToastLength.Short);
										_t.Show();
										if (_ida != null && _ida.View != null)
										{
											if (_ida.View.GetType() == typeof(HVScrollView) && ((HVScrollView)_ida.View).ChildCount > 0)
											{
												View firstLayout = ((HVScrollView)_ida.View).GetChildAt(0);
												if (firstLayout != null && firstLayout.GetType() == typeof(LayerRelativeView))
												{
													OnContextItemClick((LayerRelativeView)firstLayout, (int)ActionType.Duplicate);
												}
											}
										}
									}
									catch
									{ }
								};
								#endregion
								#region Item 3: pattern
								ImageView imgViewPattern = new ImageView(_context);
								imgViewPattern.SetImageResource(Resource.Drawable.ic_design_pattern);
								ImageElement imgPattern = new ImageElement(imgViewPattern, dlgitem_height, dlgitem_height, null);
								// Same pattern, passing ActionType.UsePattern.
								imgPattern.Click += (s, e) =>
								{
									try
									{
										if (_t != null) _t.Cancel();
										_t = Toast.MakeText(_context, "Use Object as Pattern", ToastLength.Short);
										_t.Show();
										if (_ida != null && _ida.View != null)
										{
											if (_ida.View.GetType() == typeof(HVScrollView) && ((HVScrollView)_ida.View).ChildCount > 0)
											{
												View firstLayout = ((HVScrollView)_ida.View).GetChildAt(0);
												if (firstLayout != null && firstLayout.GetType() == typeof(LayerRelativeView))
												{
													OnContextItemClick((LayerRelativeView)firstLayout, (int)ActionType.UsePattern);
												}
											}
										}
									}
									catch
									{ }
								};
								#endregion
								#region Item 4: remove
								ImageView imgViewDelete = new ImageView(_context);
								imgViewDelete.SetImageResource(Resource.Drawable.ic_design_delete);
								ImageElement imgDelete = new ImageElement(imgViewDelete, dlgitem_height, dlgitem_height, null);
								// Same pattern, passing ActionType.Delete.
								imgDelete.Click += (s, e) =>
								{
									try
									{
										if (_t != null) _t.Cancel();
										_t = Toast.MakeText(_context, "Delete Ojbect", ToastLength.Short);
										_t.Show();
										if (_ida != null && _ida.View != null)
										{
											if (_ida.View.GetType() == typeof(HVScrollView) && ((HVScrollView)_ida.View).ChildCount > 0)
											{
												View firstLayout = ((HVScrollView)_ida.View).GetChildAt(0);
												if (firstLayout != null && firstLayout.GetType() == typeof(LayerRelativeView))
												{
													OnContextItemClick((LayerRelativeView)firstLayout, (int)ActionType.Delete);
												}
											}
										}
									}
									catch
									{ }
								};
								#endregion
								#region Item 5: object information
								ImageView imgViewInfo = new ImageView(_context);
								imgViewInfo.SetImageResource(Resource.Drawable.ic_design_info);
								ImageElement imgInfo = new ImageElement(imgViewInfo, dlgitem_height, dlgitem_height, null);
								imgInfo.Click += (s, e) =>
								{
									// Unlike the other items, this toast isn't stored in _t, so
									// later taps don't cancel it, and the call has no try block
									// around it.
									Toast.MakeText(_context, "Object Information", ToastLength.Short).Show();
									ShowObjectInfoDialog();
								};
								#endregion
								#region Item 6: flipH
								ImageView imgViewFlip = new ImageView(_context);
								imgViewFlip.SetImageResource(Resource.Drawable.ic_design_flip_h);
								ImageElement imgFlip = new ImageElement(imgViewFlip, dlgitem_height, dlgitem_height, null);
								// Same pattern, passing ActionType.HorizontalFlip.
								imgFlip.Click += (s, e) =>
								{
									try
									{
										if (_t != null) _t.Cancel();
										_t = Toast.MakeText(_context, "Flip Object Horizontally", ToastLength.Short);
										_t.Show();
										if (_ida != null && _ida.View != null)
										{
											if (_ida.View.GetType() == typeof(HVScrollView) && ((HVScrollView)_ida.View).ChildCount > 0)
											{
												View firstLayout = ((HVScrollView)_ida.View).GetChildAt(0);
												if (firstLayout != null && firstLayout.GetType() == typeof(LayerRelativeView))
												{
													OnContextItemClick((LayerRelativeView)firstLayout, (int)ActionType.HorizontalFlip);
												}
											}
										}
									}
									catch
									{ }
								};
								#endregion
								#region Item 7: rotate
								ImageView imgViewSeek = new ImageView(_context);
								imgViewSeek.SetImageResource(Resource.Drawable.ic_design_rotate);
								ImageElement imgSeek = new ImageElement(imgViewSeek, dlgitem_height, dlgitem_height, null);
								// This item only forwards ActionType.Rotate; the seek bar built
								// below stays Gone here, and its progress is what actually changes
								// the angle.
								imgSeek.Click += (sender, e) =>
								{
									try
									{
										if (_t != null) _t.Cancel();
										_t = Toast.MakeText(_context, "Rotate Object", ToastLength.Short);
										_t.Show();
										if (_ida != null && _ida.View != null)
										{
											if (_ida.View.GetType() == typeof(HVScrollView) && ((HVScrollView)_ida.View).ChildCount > 0)
											{
												View childItem = ((HVScrollView)_ida.View).GetChildAt(0);
												if (childItem != null && childItem.GetType() == typeof(LayerRelativeView))
												{
													OnContextItemClick((LayerRelativeView)childItem, (int)ActionType.Rotate);
												}
											}
										}
									}
									catch
									{ }
								};
								#endregion

								section.Add(imgReverseZ);
								section.Add(imgSmallerZ);
								section.Add(imgDuplicate);
								section.Add(imgPattern);
								section.Add(imgDelete);
								section.Add(imgInfo);
								section.Add(imgFlip);
								section.Add(imgSeek);

								// The root has an empty caption; DialogAdapter turns the section's
								// elements into list rows for the ListView.
								RootElement root = new RootElement("") { section };
								DialogAdapter da = new DialogAdapter(_context, root);
								ListView _list = new ListView(_context) { Adapter = da };
								_list.Focusable = true;
								_list.ItemsCanFocus = true;
								_list.Adapter = da;
								// Alpha 225 makes the toolbar background a slightly translucent
								// light gray.
								_list.SetBackgroundColor(Color.Argb(225, 225, 225, 225));

								// The clearing above leaves _ida.pop null whenever this branch
								// runs, so a new popup is created every time.
								if (_ida.pop == null)
								{
									_ida.pop = new PopupWindow(_list, width, MainActivity.nViewHeight - App.nAdViewHeight);
									// With Focusable false the popup doesn't take focus, and
									// touches outside it are not delivered to it.
									_ida.pop.OutsideTouchable = false;
									_ida.pop.SplitTouchEnabled = true;
									_ida.pop.Touchable = true;
									_ida.pop.Focusable = false;
								}
								if (_ida.pop != null && _ida.View != null)
								_ida.pop.ShowAtLocation(_ida.View, GravityFlags.NoGravity, 0, topPopY);

								// The seek bar and its popup are created only once and kept on
								// _ida across later calls.
								if (_ida.seek == null)
								{
									_ida.seek = new SeekBar(_context);
									int dlgitem_height2 = (int)(MainActivity.nViewHeight / 12f);
									int dlgitem_margin2 = (int)(dlgitem_height2 * 0.0625f);
									int width2 = dlgitem_height2 + dlgitem_margin2;
									// The slider is placed one item width plus a margin to the
									// right of the toolbar; with a 160 px item that is x = 180, y
									// = 1120, and a width of 1120 px.
									int seek_x = width2 + dlgitem_margin2;
									_ida.seek.SetMinimumWidth(dlgitem_height2 * 7);
									_ida.seek.SetMinimumHeight(dlgitem_height2);
									_ida.seek.Layout(seek_x, dlgitem_height2 * 7, seek_x + dlgitem_height2 * 7, dlgitem_height2 * 8);
									_ida.seek.SetX(seek_x);
									_ida.seek.SetY(dlgitem_height2 * 7);
									_ida.seek.Left = seek_x;
									_ida.seek.Top = (dlgitem_height2 * 7);
									// A maximum of 360 lets the progress value serve directly as
									// an angle in degrees.
									_ida.seek.Max = 360;
									_ida.seek.Visibility = ViewStates.Gone;
									_ida.seek.SetBackgroundColor(Color.Argb(225, 225, 225, 225));
									_ida.seek.StartTrackingTouch += (sender, e) =>
									{
										// At the start of each drag the selected view's current
										// width and height are recorded in seekW and seekH.
										_ida.seekW = _ida.selectedView.Width;
										_ida.seekH = _ida.selectedView.Height;
										System.Console.WriteLine("track seek width = {0}", _ida.seekW);
										System.Console.WriteLine("track seek height = {0}", _ida.seekH);

									};
									_ida.seek.StopTrackingTouch += (sender, e) =>
									{
										// When the rotation tip setting is on, the tip is shown
										// after every drag release.
										if (App.Settings.TipRotation)
										{
											string tiptitle = "Rotate Object";
											string tipmessage = "Rotating turns off object sizing.";
											tipmessage += Environment.NewLine;
											tipmessage += "Size the object first before rotating.";
											tipmessage += Environment.NewLine;
											tipmessage += "To size a rotated object, slide the\nrotation control to 0 or 360\nto reset the object to no rotation.";
											tipmessage += Environment.NewLine;
											tipmessage += "Then select rotate again after sizing.";
											tipmessage += Environment.NewLine;
											tipmessage += "The slider all the way to left or right\nresets the object without rotation.";
											App.ShowTipMessage(tiptitle, tipmessage, _ida.View.Context, (int)App.ToolType.Rotate);
										}
									};
									_ida.seek.ProgressChanged += (sender, e) =>
									{
										if (_ida != null && _ida.View != null)
										{
											if (_ida.View.GetType() == typeof(HVScrollView) && ((HVScrollView)_ida.View).ChildCount > 0)
											{
												View childItem = ((HVScrollView)_ida.View).GetChildAt(0);
												if (childItem != null && childItem.GetType() == typeof(LayerRelativeView))
												{
													if (_ida.selectedView != null)
													{
														// Each progress change is first stored as the item's
														// Angle and then applied as the view's Rotation, so
														// the saved data and the display agree.
														_ida.selectedView.dItem.Angle = _ida.seek.Progress;
														_ida.selectedView.Rotation = _ida.selectedView.dItem.Angle;
														_ida.selectedView.Invalidate();
														// The handle view is redrawn as well so it follows
														// the rotated object.
														if (_ida.handleView != null)
														{
															_ida.handleView.Invalidate();
														}
														System.Console.WriteLine("selected GetX = {0}", _ida.selectedView.GetX());
														System.Console.WriteLine("selected GetY = {0}", _ida.selectedView.GetY());
													}
												}
											}
											// The whole design view is invalidated even when no
											// view is selected.
											_ida.View.Invalidate();
										}
									};
									// The popup is seven items wide and one item tall; it is only
									// created here, not shown.
									_ida.popseek = new PopupWindow(_ida.seek, dlgitem_height2 * 7, dlgitem_height2);
									_ida.popseek.OutsideTouchable = false;
									_ida.popseek.SplitTouchEnabled = true;
									_ida.popseek.Touchable = true;
									_ida.popseek.Focusable = false;
								}
								// Runs only when the seek bar already existed without a popup.
								// dlgitem_height uses the same formula as dlgitem_height2, so the
								// sizes match.
								if (_ida.popseek == null)
								{
									_ida.popseek = new PopupWindow(_ida.seek, dlgitem_height * 7, dlgitem_height);
									_ida.popseek.OutsideTouchable = false;
									_ida.popseek.SplitTouchEnabled = true;
									_ida.popseek.Touchable = true;
									_ida.popseek.Focusable = false;
								}
							}
						}
						catch
						{ }
					});
			}

			/// <summary>
			/// design object information dialog.
			/// </summary>
			public void ShowObjectInfoDialog()
			{
				// Nothing happens when no view is selected; _ida itself is used without a check.
				if (_ida.selectedView != null)
				{
					ObjectsInfoItem objectInfo = new ObjectsInfoItem();
					string commonName = string.Empty;
					int nCategoryId = -1;
					int nSubCategoryId = -1;
					// Fills objectInfo from the selected item's ObjectID. The empty common name and -1
					// ids are passed as they stand.
					ObjectFinder.Instance.GetObjectInfo(objectInfo, (int)_ida.selectedView.dItem.ObjectID, commonName, nCategoryId, nSubCategoryId);

					// dialog stays null until the list of rows has been built.
					Android.App.Dialog dialog = null;

					// items
					Section section = new Android.Dialog.Section();

					// Every row uses the InfoListItemSubtitleOnly layout, with the caption as its
					// label and Value as the text.
					StringElement common = new StringElement("Common Name", Resource.Layout.InfoListItemSubtitleOnly);
					common.Value = _ida.selectedView.dItem.Common;

					StringElement botanical = new StringElement("Botanical Name", Resource.Layout.InfoListItemSubtitleOnly);
					botanical.Value = _ida.selectedView.dItem.Botanical;

					StringElement category = new StringElement("Category", Resource.Layout.InfoListItemSubtitleOnly);
					category.Value = objectInfo.Category;

					StringElement subcategory = new StringElement("Subcategory", Resource.Layout.InfoListItemSubtitleOnly);
					subcategory.Value = objectInfo.Subcategory;

					StringElement zone = new StringElement("Climate Zones", Resource.Layout.InfoListItemSubtitleOnly);
					zone.Value = objectInfo.Zone;

					StringElement color = new StringElement("Color", Resource.Layout.InfoListItemSubtitleOnly);
					color.Value = objectInfo.Color;

					StringElement soil = new StringElement("Soil", Resource.Layout.InfoListItemSubtitleOnly);
					soil.Value = objectInfo.Soil;

					StringElement desc = new StringElement("Description", Resource.Layout.InfoListItemSubtitleOnly);
					desc.Value = objectInfo.Description;

					StringElement contrib = new StringElement("Image Contributor", Resource.Layout.InfoListItemSubtitleOnly);
					contrib.Value = objectInfo.ImageContributor;

					// Common name, category and subcategory are always added, even when empty; the
					// other rows appear only when their text is non-empty.
					section.Add(common);
					// The botanical check reads the selected item's own data, while the later
					// checks read the looked-up objectInfo.
					if (!String.IsNullOrEmpty(_ida.selectedView.dItem.Botanical))
						section.Add(botanical);
					section.Add(category);
					section.Add(subcategory);
					if (!String.IsNullOrEmpty(objectInfo.Zone))
						section.Add(zone);
					if (!String.IsNullOrEmpty(objectInfo.Color))
						section.Add(color);
					if (!String.IsNullOrEmpty(objectInfo.Soil))
						section.Add(soil);
					if (!String.IsNullOrEmpty(objectInfo.Description))
						section.Add(desc);
					if (!String.IsNullOrEmpty(objectInfo.ImageContributor))
						section.Add(contrib);

					// The root caption is the section heading; the dialog title set below adds the
					// item's common name.
					RootElement root = new RootElement("Object Information") { section };
					DialogAdapter da = new DialogAdapter(_context, root);
					ListView _list = new ListView(_context) { Adapter = da };

					// The dialog uses the full platform Theme, then gets a transparent window
					// background so the list's translucent gray shows through.
					dialog = new Android.App.Dialog(_context, Android.Resource.Style.Theme);
					string title = "Object Information: " + _ida.selectedView.dItem.Common;
					dialog.SetTitle(title);
					_list.SetBackgroundColor(Color.Argb(240, 200, 200, 200));
					dialog.SetContentView(_list);
					dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

					// The dialog is a third of the screen wide, or half on dense screens; since &&
					// binds tighter than ||, a 1080 px height at density 3 or a 720 px height at
					// density 2 gives half, while 1080 px at density 2 stays a third.
					int dlgwidth = Resources.DisplayMetrics.WidthPixels / 3;
					if (Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2 ||
						Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2)
						dlgwidth = Resources.DisplayMetrics.WidthPixels / 2;
					// The dialog takes the full display height and is centred.
					dialog.Window.SetLayout(dlgwidth, Resources.DisplayMetrics.HeightPixels);
					dialog.Window.SetGravity(GravityFlags.Center);
					// The dialog can be closed with the back key or by tapping outside it.
					dialog.SetCanceledOnTouchOutside(true);
					dialog.SetCancelable(true);
					dialog.Show();

				}
			}

		}
	}
}
