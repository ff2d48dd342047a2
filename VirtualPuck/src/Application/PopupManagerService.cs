/*
 * Shows and positions one popup window at a time next to an anchor element. ShowPopup closes any
 * current popup, makes the new binding active, shows the window and then places it.
 * SyncPopupBindingToAnchor either computes an absolute position for a region or shifts the popup
 * so its arrow point meets the anchor point. KeepActivePopupOnScreen then flips the anchor side,
 * or moves the owner window, when the popup crosses a primary-screen edge. Storyboards are cloned
 * before use, and the device scale is read through the owner window and cached.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using VirtualPuck.View;
using VirtualPuck.Utils;

namespace VirtualPuck.Application
{
    public class PopupManagerService
    {
        // Provides access to the PopupBinding data associated with the currently displayed popup
        public PopupBinding ActivePopupBinding { get; set; }

        // Provide access to the Popup instance itself.
        public IPopup ActivePopup
        {
            get { return ActivePopupBinding.Popup; }
        }

        public void ShowPopup(PopupBinding binding)
        {
            // Only one popup is active at a time: the previous one is closed, with its hide
            // animation if it has one, before the new binding replaces it.
            CloseAndRemoveCurrentPopup();

            ActivePopupBinding = binding;

            // An owner window is required, since positioning and the scale factors are read
            // through it.
            if (ActivePopupBinding.Popup.Window.Owner == null)
            {
                throw new ArgumentNullException("popup.Window.Owner");
            }

            ActivePopupBinding.Popup.ContentRoot.Visibility = Visibility.Visible;
            // The content starts transparent so the window is not seen at its old place before it
            // is moved; the show storyboard, if any, runs afterwards.
            ActivePopupBinding.Popup.ContentRoot.Opacity = 0;
            ActivePopupBinding.Popup.Show();

            // The native handle exists only once the window has been shown, so it is read after
            // Show.
            ActivePopupBinding.PopupHwnd = new WindowInteropHelper(ActivePopupBinding.Popup.Window).Handle;

            SyncPopupBindingToAnchor(ActivePopupBinding);
            KeepActivePopupOnScreen();

            //= BEGIN ANIMATION CODE =
            var clonedShowAnimation = (ActivePopupBinding.ShowAnimation == null) ? null : ActivePopupBinding.ShowAnimation.Clone();

            if (clonedShowAnimation != null)
            {
                Storyboard.SetTarget(clonedShowAnimation, ActivePopupBinding.Popup.ContentRoot);
                clonedShowAnimation.Begin();
            }
            //= END ANIMATION CODE =
        }

        public void KeepActivePopupOnScreen()
        {
            if (ActivePopupBinding == null || ActivePopupBinding.Popup == null) return;

            IPopup popup = ActivePopupBinding.Popup;

            if (ActivePopupBinding.Strategy == PopupBindingStrategy.FlipFlop)
            {
                // Only the anchor side is tested: a popup anchored Right at Left 1700 with Width
                // 300 on a 1920-wide screen reaches 2000, so it flips. The Bottom case uses the
                // owner's top plus its height plus the popup's height, not the popup's own top.
                if ((ActivePopupBinding.AnchorSide == PopupSide.Left && popup.Left <= 0)
                    || (ActivePopupBinding.AnchorSide == PopupSide.Right && popup.Left + popup.Width >= SystemParameters.PrimaryScreenWidth)
                    || (ActivePopupBinding.AnchorSide == PopupSide.Top && popup.Top <= 0)
                    || (ActivePopupBinding.AnchorSide == PopupSide.Bottom && ActivePopupBinding.Owner.Top + (ActivePopupBinding.Owner.Height + popup.Height) > SystemParameters.PrimaryScreenHeight))
                {
                    ActivePopupBinding.AnchorSide = PopupHelper.Opposing(ActivePopupBinding.AnchorSide);
                    // The flip is applied once and not checked again, so a popup that also
                    // overflows on the new side stays there.
                    SyncPopupBindingToAnchor(ActivePopupBinding, false);
                }
            }
            else if (ActivePopupBinding.Strategy == PopupBindingStrategy.BumpBack)
            {
                var deltaX = 0d;
                var deltaY = 0d;
                var shouldUpdate = false;

                if (popup.Left < 0)
                {
                    deltaX = -popup.Left;
                    shouldUpdate = true;
                }

                // When a popup overflows both left and right, this right-edge delta replaces the
                // left one.
                if (popup.Left + popup.Width > SystemParameters.PrimaryScreenWidth)
                {
                    deltaX = SystemParameters.PrimaryScreenWidth - (popup.Left + popup.Width);
                    shouldUpdate = true;
                }

                if (popup.Top < 0)
                {
                    deltaY = -popup.Top;
                    shouldUpdate = true;
                }

                // Owner Top 900, owner Height 100 and popup Height 150 on a 1080-high screen give
                // 1150, so deltaY is -70 and the owner moves up by 70; this replaces any delta
                // from the top check.
                if (ActivePopupBinding.Owner.Top + (ActivePopupBinding.Owner.Height + popup.Height) > SystemParameters.PrimaryScreenHeight)
                {
                    deltaY = SystemParameters.PrimaryScreenHeight - (ActivePopupBinding.Owner.Height + popup.Height + ActivePopupBinding.Owner.Top);
                    shouldUpdate = true;
                }

                if (shouldUpdate)
                {
                    // The owner window is moved, not the popup; the resync then places the popup
                    // against its anchor again.
                    ActivePopupBinding.Owner.Top += deltaY;
                    ActivePopupBinding.Owner.Left += deltaX;

                    SyncPopupBindingToAnchor(ActivePopupBinding, false);
                }
            }
        }

        /// <summary>
        /// With becauseClicked, popups that disallow click dismissal stay open. Without a hide
        /// animation the popup window is closed at once.
        /// </summary>
        public void CloseAndRemoveCurrentPopup(bool becauseClicked = false)
        {
            if (ActivePopupBinding != null && ActivePopupBinding.Popup != null)
            {
                if (becauseClicked && !ActivePopupBinding.CanBeDismissedByClicking)
                {
                    return;
                }

                // The popup is held in a local so the Completed handler closes this popup even
                // after a new binding has become active.
                IPopup closingPopup = ActivePopupBinding.Popup;

                //= BEGIN ANIMATION CODE =
                var clonedHideAnimation = (ActivePopupBinding.HideAnimation == null) ? null : ActivePopupBinding.HideAnimation.Clone();

                if (clonedHideAnimation != null)
                {
                    EventHandler eventHandler = (o, e) =>
                    {
                        closingPopup.Close();
                    };

                    Storyboard.SetTarget(clonedHideAnimation, closingPopup.ContentRoot);
                    clonedHideAnimation.Completed += eventHandler;

                    clonedHideAnimation.Begin();
                }
                else
                {
                    closingPopup.Close();
                }
                //= END ANIMATION CODE =
            }

            // The binding is cleared at once, before any hide animation finishes, so a following
            // ShowPopup finds no active popup to close.
            ActivePopupBinding = null;
        }

        public bool CloseAndRemovePopupIfShown(Type type)
        {
            // The match is on the exact runtime type, so a subclass of type does not match.
            if (ActivePopupBinding != null && ActivePopup.GetType() == type)
            {
                CloseAndRemoveCurrentPopup();
                return true;
            }

            return false;
        }

        public void CloseAndRemoveCurrentPopupImmediately()
        {
            // Unlike CloseAndRemoveCurrentPopup, this skips any hide animation and ignores the
            // click-dismissal setting.
            if (ActivePopupBinding != null && ActivePopupBinding.Popup != null)
            {
                ActivePopupBinding.Popup.Close();
                ActivePopupBinding = null;
            }
        }

        public void ResyncActivePopup()
        {
            // Reapplies anchor positioning to the active popup; with no active binding, nothing
            // happens.
            SyncPopupBindingToAnchor(ActivePopupBinding);
        }

        private void SyncPopupBindingToAnchor(PopupBinding binding, bool recurse = true)
        {
            if (binding == null || binding.Popup == null) return;

            IPopup popup = binding.Popup;

            popup.UpdateArrowPoints();

            if (binding.Strategy == PopupBindingStrategy.RegionBased)
            {
                var region = binding.CurrentRegion;

                var ownerControl = binding.OwnerContent ?? popup.Window.Owner;

                var ownerSize = new Size(ownerControl.ActualWidth, ownerControl.ActualHeight);
                var popupSize = new Size(popup.Window.ActualWidth, popup.Window.ActualHeight);
                var ownerPosition = ownerControl.PointToScreen(new Point(0, 0));
                // PointToScreen gives device pixels, and multiplying by ScaleX and ScaleY turns
                // them into the units used by Left and Top; for example, 300 px at 150% scaling
                // becomes 200.
                var ownerVector = new Vector(ownerPosition.X * ScaleX, ownerPosition.Y * ScaleY);

                if (binding.ArrowGlyphsEnabled && popup.ArrowGlyphs != null)
                {
                    // All glyphs are hidden, then only the one keyed by the opposing region is
                    // shown.
                    popup.ArrowGlyphs.Values.Each((v) => v.Visibility = Visibility.Collapsed);
                    popup.ArrowGlyphs[PopupHelper.Opposing(binding.CurrentRegion)].Visibility = Visibility.Visible;
                }

                var position = PopupHelper.PopupPosition(region, ownerSize, popupSize, ownerVector, binding.Offset ?? 0);

                popup.Left = position.X;
                popup.Top = position.Y;

                // RegionBased positioning is absolute and ends here, so AnchorSide and
                // AnchorPoints are not used for it.
                return;
            }

            if (binding.ArrowGlyphsEnabled && popup.ArrowGlyphs != null)
            {
                popup.ArrowGlyphs.Values.Each((v) => v.Visibility = Visibility.Collapsed);
                popup.ArrowGlyphs[PopupHelper.Opposing(binding.AnchorSide)].Visibility = Visibility.Visible;
            }

            var arrowPoint = binding.AnchorPoint;
            // The popup moves by the difference between the anchor's screen point and the popup's
            // arrow point on the opposing side, so the shift is relative to where the popup
            // already is, not an absolute placement.
            var offsetVector = Point.Subtract(arrowPoint, popup.ArrowPoints[PopupHelper.Opposing(binding.AnchorSide)]);

            // The shift is scaled as in the region case: 30 device pixels at a TransformToDevice
            // factor of 1.5 move the popup by 20.
            popup.Left += offsetVector.X * ScaleX;
            popup.Top += offsetVector.Y * ScaleY;
        }

        private double scaleX;
        private double scaleY;

        protected double ScaleX
        {
            get
            {
                // Zero marks the factor as not yet computed; once computed, it is kept for the
                // life of the service.
                if (scaleX == 0)
                {
                    PresentationSource source = null;
                    if (ActivePopupBinding != null && ActivePopupBinding.Owner != null)
                    {
                        source = PresentationSource.FromVisual(ActivePopupBinding.Owner);
                    }

                    if (source != null)
                    {
                        // M11 is the horizontal device scale, so a factor of 1.5 gives about
                        // 0.667.
                        scaleX = 1 / source.CompositionTarget.TransformToDevice.M11;
                    }
                    else
                    {
                        // Without a presentation source, for example before the owner is shown, 1
                        // is returned and nothing is cached, so a later call can still compute the
                        // factor.
                        return 1;
                    }
                }

                return scaleX;
            }
        }

        protected double ScaleY
        {
            get
            {
                // Follows the same scheme as ScaleX, using the vertical factor M22.
                if (scaleY == 0)
                {
                    PresentationSource source = null;
                    if (ActivePopupBinding != null && ActivePopupBinding.Owner != null)
                    {
                        source = PresentationSource.FromVisual(ActivePopupBinding.Owner);
                    }

                    if (source != null)
                    {
                        scaleY = 1 / source.CompositionTarget.TransformToDevice.M22;
                    }
                    else
                    {
                        return 1;
                    }
                }

                return scaleY;
            }
        }
    }

    public class PopupBinding
    {
        public PopupBindingStrategy Strategy;

        public PopupBinding()
        {
            Strategy = PopupBindingStrategy.FlipFlop;
            CanBeDismissedByClicking = true;
            ArrowGlyphsEnabled = true;
        }

        // The popup itself
        public IPopup Popup { get; set; }

        // A reference to the popups window's native handle
        public IntPtr PopupHwnd { get; set; }

        // The anchor to position the popup to
        public FrameworkElement Anchor { get; set; }

        // The anchor's point relative to position the popup to
        public Point AnchorPoint
        {
            // Throws KeyNotFoundException when AnchorPoints has no entry for the current
            // AnchorSide.
            get { return Anchor.PointToScreen(AnchorPoints[AnchorSide]); }
        }

        // The side of the anchor to position the popup to
        public PopupSide AnchorSide { get; set; }

        // A dictionary of all four sides of the anchor to their defined anchor points
        public Dictionary<PopupSide, Point> AnchorPoints { get; set; }

        // Can the popup be closed by simply clicking somewhere else or do
        // the developer's have to close it themselves?
        public bool CanBeDismissedByClicking { get; set; }

        // Should the popup show arrow glyphs?
        public bool ArrowGlyphsEnabled { get; set; }

        // Show animation
        public Storyboard ShowAnimation { get; set; }

        // Hide animation
        public Storyboard HideAnimation { get; set; }

        // The current region of the anchor a popup is associated with
        public Region CurrentRegion { get; set; }

        // The owner content to offset the pointer from
        public FrameworkElement OwnerContent { get; set; }

        // The offset distance from the origin to the pointer
        public int? Offset { get; set; }

        // The window that owns the popup's window
        public Window Owner
        {
            get { return Popup.Window.Owner; }
        }
    }
}
