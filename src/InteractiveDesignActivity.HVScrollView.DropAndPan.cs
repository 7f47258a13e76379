/*
 * Handles drag-and-drop onto the scroll view and decides when a touch gesture becomes a pan of the
 * zoomed content. When a drag starts, the popover is made transparent so the drop area stays
 * visible. On drop, a Product built from the clip's text items is handed to the LayerRelativeView
 * child at the drop point. When the drag ends, the popover is restored and focus is pushed back to
 * the activity view and the handle. Touch interception reads selection, mode, lock and zoom state
 * from the owning activity through _ida.
 */
using System;
using System.Drawing;
using MonoCross;
using MonoCross.Droid;
using MonoCross.Navigation;
using ProPresenter;
using ProPresenter.Resources;
using ProPresenter.Utilities;
using Android;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Runtime;
using Android.Content.Res;
using Android.Graphics;
using Android.Provider;
using Android.Util;
using AndroidHUD;
using Java.Lang;
using Xamarin.Essentials;
using PixelFormat = Android.Graphics.Format;
using Orientation = Android.Content.Res.Orientation;
using Permission = Android.Content.PM.Permission;
using Camera = Android.Hardware.Camera;
using ShutterCallback = Android.Hardware.Camera.IShutterCallback;
using PictureCallback = Android.Hardware.Camera.IPictureCallback;
using Size = Android.Hardware.Camera.Size;
using IPictureCallback = Android.Hardware.Camera.IPictureCallback;
using FocusMode = Android.Hardware.Camera.Parameters.FocusModes;

namespace TelnoBex.Droid
{
	public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
	{
		public partial class HVScrollView : FrameLayout, View.IOnDragListener
		{
			/// <summary>
			/// Drag callbacks arrive here; cases that break, and any exception thrown, end in the
			/// base drag handler's result.
			/// </summary>
			public bool OnDrag(View v, DragEvent e)
			{
				try
				{
					DragAction action = e.Action;
					switch (action)
					{
						case DragAction.Started:
							{
								if (_ida != null && _ida.popover != null && _ida.View != null)
								{
									// The popover window is stretched to display width and view
									// height, and its list and window are made transparent;
									// returning true keeps this view receiving the rest of the
									// drag's events.
									_ida.popover.Window.SetLayout(_ida.nDisplayWidth, _ida.nViewHeight);
									
									_ida.popover.expandableistView.Alpha = 0;
									_ida.popover.Window.Attributes.Alpha = 0;
									_ida.popover.Window.SetBackgroundDrawableResource(Resource.Mipmap.ic_xarrow);
									_ida.View.Invalidate();
								}
								return true;
							}
						case DragAction.Drop:
							{
								View childView = GetChildAt(0);
								// The type is compared exactly, so only a LayerRelativeView
								// itself, not a subclass, accepts the drop.
								if (childView != null && childView.GetType() == typeof(LayerRelativeView))
								{
									ClipData cd = e.ClipData;
									if (cd != null)
									{
										string szName = String.Empty, szDir = String.Empty, szFileName = String.Empty;
										// Items are read by position: item 0 is the name, item 1
										// the directory and item 2 the file name. Missing items
										// stay empty, so a two-item clip gives an empty file name.
										if (cd.ItemCount > 0)
										{
											ClipData.Item cdItem = cd.GetItemAt(0);
											szName = cdItem.Text;
											if (cd.ItemCount > 1)
											{
												cdItem = cd.GetItemAt(1);
												szDir = cdItem.Text;
											}
											if (cd.ItemCount > 2)
											{
												cdItem = cd.GetItemAt(2);
												szFileName = cdItem.Text;
											}
										}
										// The new product is placed at the drop's X and Y, which
										// are in this view's coordinates.
										Product p = new Product();
										p.Name = szName;
										p.ImageDirectory = szDir;
										p.ImageFileName = szFileName;
										((LayerRelativeView)childView).AddGalleryObject(e.GetX(), e.GetY(), p);
										// Returning true makes the Ended event report the
										// drop as handled.
										return true;
									}
								}
								// A drop is reported as handled even when nothing was added.
								return true;
							}
						case DragAction.Ended:
							{
								// This reverses the Started settings: it hides the popover, swaps
								// the background and restores the list and window alpha.
								if (_ida != null && _ida.popover != null && _ida.View != null)
								{
									_ida.popover.Hide();
									_ida.popover.Window.SetBackgroundDrawableResource(Resource.Mipmap.ic_xarrowr);
									_ida.popover.expandableistView.Alpha = 255;
									_ida.popover.Window.Attributes.Alpha = 60;
									
									_ida.View.RequestFocus();
									_ida.View.RequestFocusFromTouch();
									_ida.View.Selected = true;

									// Focus and selection move to the selected view and the
									// handle, and the handle is raised and clicked.
									if (_ida.selectedView != null && _ida.selectedView != null && _ida.handleView != null)
									{
										_ida.selectedView.RequestFocus();
										_ida.handleView.RequestFocus();
										_ida.selectedView.RequestFocusFromTouch();
										_ida.handleView.RequestFocusFromTouch();
										_ida.handleView.Selected = true;
										_ida.handleView.BringToFront();
										_ida.handleView.PerformClick();

										try
										{
											// Synthetic pointer events at (0,0) with down and
											// event time 1 and the shift meta state go to this
											// view and then to the handle; any failure is ignored.
											DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.PointerDown, 0, 0, MetaKeyStates.ShiftMask));
											DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.PointerUp, 0, 0, MetaKeyStates.ShiftMask));
											_ida.handleView.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.PointerUp, 0, 0, MetaKeyStates.ShiftMask));
											_ida.handleView.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.PointerDown, 0, 0, MetaKeyStates.ShiftMask));
										}
										catch { }
										
										_ida.handleView.PerformClick();
									}
								}
								break;
							}
						case DragAction.Location:
						default:
							break;
					}

					return base.OnDragEvent(e);
				}
				catch { }
				return base.OnDragEvent(e);
			}

			/// <summary>
			/// Down, up, move, pointer-up and outside touches go to the view's own handler; any
			/// other action, such as Cancel, is consumed without forwarding.
			/// </summary>
			public bool OnTouch(View v, MotionEvent e)
			{
				switch (e.Action)
				{
					case MotionEventActions.Down:
						return v.OnTouchEvent(e);
					case MotionEventActions.Up:
						return v.OnTouchEvent(e);
					case MotionEventActions.Move:
						return v.OnTouchEvent(e);
					case MotionEventActions.PointerUp:
						return v.OnTouchEvent(e);
					case MotionEventActions.Outside:
						return v.OnTouchEvent(e);
					default:
						return true;
				}
			}

			public override bool OnInterceptTouchEvent(MotionEvent ev)
			{
				// While a view is selected or pattern mode is on, the base class decides, so
				// children keep their touches.
				if (_ida.selectedView != null || _ida.bPatternMode)
					return base.OnInterceptTouchEvent(ev);  
				// Panning is considered only when the background is unlocked and the content is
				// zoomed by flag or has a last zoom factor other than 1; otherwise this returns
				// false.
				if (!_ida.bLockBackground && ( _ida.bIsZoomed || _ida.fLastZoomFactor != 1) )
				{
					
					MotionEventActions action = ev.Action;
					// Once a drag is under way, moves are intercepted without rechecking distance.
					if (action == MotionEventActions.Move && mIsBeingDragged){
						return true;
					}

					if (!CanScroll())
					{
						mIsBeingDragged = false;
						return false;
					}

					float y = ev.GetY();
					float x = ev.GetX();

					switch (action)
					{
						case MotionEventActions.Move:
							// Distance is measured from the Down point. With a slop of 8, a
							// 10-pixel move on either axis starts a drag.
							var yDiff = (int) System.Math.Abs(y - mLastMotionY);
							int xDiff = (int) System.Math.Abs(x - mLastMotionX);
							if (yDiff > mTouchSlop || xDiff > mTouchSlop)
							{
								mIsBeingDragged = true;
							}
							break;
						case MotionEventActions.Down:
							mLastMotionY = y;
							mLastMotionX = x;
							// A Down that arrives while the scroller has not finished is
							// intercepted at once.
							mIsBeingDragged = !this.mScroller.IsFinished;
							break;
						case MotionEventActions.Up:
						case MotionEventActions.Cancel:
							mIsBeingDragged = false;
							break;
					}
					// Returning true takes the rest of the gesture away from the children.
					return mIsBeingDragged;
				}
				return false;
			}
		}
	}
}
