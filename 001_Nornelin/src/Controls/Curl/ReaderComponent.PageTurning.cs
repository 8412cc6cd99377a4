/*
 * Animates the page curl for the reader control. The manipulation handlers turn a horizontal drag
 * into a percent value, and Set3rdPagePosition turns that percent into translations, rotations,
 * clips and opacities for the turning page and its shadows, using a chain of trigonometric
 * getters. The percent field is shared state: every overload that takes a percent writes it before
 * computing, so each later getter sees the last value written. When the gesture ends, a forward or
 * back storyboard is queued on the page turning queue, and the keyframe builders sample a position
 * function once per percent step. A press held still past a timeout instead turns on text
 * selection and shows the selection menu.
 */
#pragma warning disable 1591

namespace Nornelin.Controls.Curl
{
    using Curl;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Linq;
    using Windows.Foundation;
    using Windows.Storage;
    using Windows.System;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Documents;
    using Windows.UI.Xaml.Input;
    using Windows.UI.Xaml.Media;
    using Windows.UI.Xaml.Media.Animation;
    using Windows.UI.Xaml.Media.Imaging;

    public sealed partial class ReaderComponent : UserControl, INotifyPropertyChanged
    {
        #region [ Page turning animation functions ]

        /// <summary>
        /// Base length for the geometry chain: k4 minus the K14 and K11 lengths. GetG5, GetK13 and
        /// GetK15 all build on this value.
        /// </summary>
        private double GetK12()
        {
            return k4 - GetK14() - GetK11();
        }

        /// <summary>
        /// Like the other overloads that take a percent, this stores the argument in the percent
        /// field and then evaluates. It leaves the field changed for every getter called
        /// afterwards, and its single percent argument matches how the keyframe builders call their
        /// handler.
        /// </summary>
        private double GetG5(double percent)
        {
            this.percent = percent;
            return GetG5();
        }

        private double GetG5()
        {
            // Divides the K12 length by the cosine of the complement of Alpha. This projects that
            // length along the fold line, which the shadow on page four is placed from.
            return GetK12() / Math.Cos(ToRadians(90 - Alpha));
        }

        private double GetK13()
        {
            return GetG5() * Math.Sin(ToRadians(90 - Alpha));
        }

        private double GetK15(double percent)
        {
            this.percent = percent;
            return GetK15();
        }

        private double GetK15()
        {
            return GetK12() * Math.Sin(ToRadians(90 - Alpha));
        }

        private double GetK16()
        {
            // The K3 length projected by the cosine of 90 - Alpha. GetG7 subtracts it from k4.
            return GetK3() * Math.Cos(ToRadians(90 - Alpha));
        }

        private double GetG7()
        {
            return k4 - GetK16();
        }

        private double GetK18(double percent)
        {
            this.percent = percent;
            return GetK18();
        }

        private double GetK18()
        {
            // GetK18 and GetK17 split the same G7 length into cosine and sine components.
            // Set3rdPagePosition uses them as the X and Y of the inner shadow clip.
            return GetG7() * Math.Cos(ToRadians(90 - Alpha));
        }

        private double GetK17(double percent)
        {
            this.percent = percent;
            return GetK17();
        }

        private double GetK17()
        {
            return GetG7() * Math.Sin(ToRadians(90 - Alpha));
        }

        private double GetPage3TopShadowsGroupHOffset(double percent)
        {
            this.percent = percent;
            return GetPage3TopShadowsGroupHOffset();
        }

        /// <summary>
        /// Piecewise offset for the top shadow group. Up to Percent 1 it keeps the initial value of
        /// startPercent (50). Below 40 it is -10 * horMult. From 40 it rises linearly, so it
        /// reaches 90 * horMult at Percent 70. Example: at Percent 55, percentInRange is 15 and
        /// percentForMaxVal is 0.3, which gives a scope of 50 and (50 - 10) * horMult = 40 *
        /// horMult. Portrait adds 20 in every branch.
        /// </summary>
        private double GetPage3TopShadowsGroupHOffset()
        {
            const double startValue = -10;
            const double endValue = 100;

            const double d = 40;
            const double startPercent = 50;
            const double endPercent = 70;

            double value = startPercent;

            if (Percent > 1)
            {
                if (Percent < d)
                {
                    value = startValue * horMult;
                }
                else
                {
                    var percentInRange = Percent - d;
                    // (70 - 40) / 100 = 0.3, so each percent past d adds about 3.33 to the scope
                    // multiplier.
                    var percentForMaxVal = (endPercent - d) / 100;
                    var scopeMultForPercent = percentInRange / percentForMaxVal;

                    value = ((endValue / 100 * scopeMultForPercent + startValue) * horMult);
                }
            }

            if(IsPortrait)
            {
                value = value + 20;
            }

            return value;
        }

        private double GetShadowOnP4HOffset(double percent)
        {
            this.percent = percent;
            return GetShadowOnP4HOffset();
        }

        private double GetShadowOnP4HOffset()
        {
            const double startValue = 50;

            const double d = 50;
            const double endPercent = 65;

            // Near the start of a turn the shadow is pushed 50 units to the left.
            if (Percent <= 0.1)
            {
                return -50;
            }

            if (Percent < d)
            {
                // Between 0.1 and d the shadow stays fixed: 15 in portrait, 0 otherwise.
                return IsPortrait ? 15 : 0;
            }

            var percentInRange = Percent - d;
            var percentForMaxVal = (endPercent - d) / 100;
            var scopeMultForPercent = percentInRange / percentForMaxVal;

            // Linear growth past d. Example: at Percent 60, the scope is 10 / 0.15 ≈ 66.7, so the
            // offset is 50 / 100 * 66.7 ≈ 33.3 * horMult. It reaches 50 * horMult at Percent 65.
            return (startValue / 100 * scopeMultForPercent) * horMult;
        }

        private Rect GetShadowOnP4Clip(double percent)
        {
            this.percent = percent;
            return GetShadowOnP4Clip();
        }

        private Rect GetShadowOnP4Clip()
        {
            // In portrait the clip is as tall as the window; in landscape a fixed height of 1000
            // is used.
            var height = IsPortrait ? WindowRect.Height : 1000;

            // Early in the turn the clip starts lower and further right, at X 52 for the original
            // aspect ratio and 35 otherwise.
            if (Percent < 12)
            {
                return new Rect(isOriginalAspectRatio ? 52 : 35, 10, 300, height);
            }

            return new Rect(30, 0, 300, height);
        }

        private double GetShadowUnderPage3HPosition()
        {
            return -70;
        }

        private double GetShadowsOpacity(double percent)
        {
            this.percent = percent;
            return GetShadowsOpacity();
        }

        /// <summary>
        /// Shadows stay fully opaque until Percent 50, then fade linearly to 0 at LastPercent.
        /// There the scope multiplier is (LastPercent - 50) / ((LastPercent - 50) / 100) = 100, and
        /// 1 - 1 = 0.
        /// </summary>
        private double GetShadowsOpacity()
        {
            const double maxValue = 1;

            const double d = 50;


            if (Percent < d)
            {
                return maxValue;
            }

            var percentInRange = Percent - d;
            var percentForMaxVal = (LastPercent - d) / 100;
            var scopeMultForPercent = percentInRange / percentForMaxVal;

            return maxValue - ((maxValue / 100 * scopeMultForPercent));
        }

        private Grid GetCurrentGrid()
        {
            // Dragging right shows the previous spread, so the second page is taken from the
            // Previous position; otherwise it comes from Next.
            var position = isMovingRight ? PageDispatcher.PagePositions.Previous : PageDispatcher.PagePositions.Next;
            var page = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, position);
            if (page == null)
            {
                return null;
            }

            // The clip that Set3rdPagePosition adjusts belongs to the Grid that holds the page.
            // The result is null when no page exists at that position.
            return page.Parent as Grid;
        }

        /// <summary>
        /// Assumes each target's RenderTransform and clip transform is a TransformGroup whose
        /// children have the exact types and order indexed here. A translate at the wrong index
        /// makes the as-cast null, and a non-group throws on the cast. The holder grid, the page
        /// grid and the page panel receive translation, offset and the Beta rotation. The clips are
        /// turned by 90 - Alpha so they follow the fold.
        /// </summary>
        private void Set3rdPagePosition()
        {
            (((TransformGroup)pageThreeHolderGrid.RenderTransform).Children[0] as TranslateTransform).X = GetPage3HolderHTranslation();
            (((TransformGroup)page3Grid.RenderTransform).Children[0] as TranslateTransform).X = GetK2();
            (((TransformGroup)page3Grid.RenderTransform).Children[0] as TranslateTransform).Y = GetK8();

            (((TransformGroup)page3Panel.RenderTransform).Children[0] as RotateTransform).Angle = GetBeta();

            (((TransformGroup)((RectangleGeometry)pageThreeHolderGrid.Clip).Transform).Children[1] as RotateTransform).Angle = 90 - Alpha;
            (((TransformGroup)((RectangleGeometry)pageThreeHolderGrid.Clip).Transform).Children[0] as TranslateTransform).X = GetG2()
                + (!IsPortrait ? 7 : 12);

            // currentGrid is cached across drag steps. ManipulationDeltaHandler clears it when a
            // backward turn starts, so the lookup runs again for the new direction.
            if (currentGrid == null)
            {
                currentGrid = GetCurrentGrid();
            }

            // In portrait, below Percent 30, the current page's clip is shifted 100 further right.
            if (currentGrid != null)
            {
                (((TransformGroup)((RectangleGeometry)currentGrid.Clip).Transform).Children[1] as RotateTransform).Angle = 90 - Alpha;
                (((TransformGroup)((RectangleGeometry)currentGrid.Clip).Transform).Children[0] as TranslateTransform).X = GetG2() +
                    ((IsPortrait ? (Percent < 30 ? 100 : 0) : 0));

            }

            (((TransformGroup)page3TopShadowsGroup.RenderTransform).Children[0] as TranslateTransform).X = (k4 - GetK1()) + GetPage3TopShadowsGroupHOffset();
            (((TransformGroup)page3TopShadowsGroup.RenderTransform).Children[1] as RotateTransform).Angle = 90 - Alpha;
            (((TransformGroup)((RectangleGeometry)page3TopShadowsGroup.Clip).Transform).Children[0] as RotateTransform).Angle = 90 - Alpha;

            (((TransformGroup)page3TopShadowsGroup.RenderTransform).Children[0] as TranslateTransform).Y = GetK10()
                - (35);

            // The top shadows and the page four shadow share one opacity curve.
            page3TopShadowsGroup.Opacity = GetShadowsOpacity();

            double d;

            // Inner clip offset. It is 42 below Percent 10 and 40 below 14, but only for the
            // original aspect ratio; otherwise it is 27 in portrait or 35 in landscape. Example:
            // at Percent 12 with the original aspect ratio, d is 40.
            if(Percent<10 && isOriginalAspectRatio)
            {
                d = 42;
            }
            else if (Percent < 14 && isOriginalAspectRatio)
            {
                d = 40;
            }
            else
            {
                d = IsPortrait ? 27 : 35;
            }

            var value = GetK18() + d;

            (((TransformGroup)((RectangleGeometry)page3TopShadowsGroupInt.Clip).Transform).Children[1] as TranslateTransform).X = value;


            (((TransformGroup)((RectangleGeometry)page3TopShadowsGroupInt.Clip).Transform).Children[1] as TranslateTransform).Y = 0 - GetK17() - (20);

            (((TransformGroup)((RectangleGeometry)page3TopShadowsGroupInt.Clip).Transform).Children[0] as RotateTransform).Angle = 90 - Alpha;

            (((TransformGroup)shadowOnP4.RenderTransform).Children[0] as TranslateTransform).X = GetG5() - 15 * horMult - GetShadowOnP4HOffset();

            (((TransformGroup)shadowOnP4.RenderTransform).Children[0] as TranslateTransform).Y = 0 - (GetK15());
            (((TransformGroup)shadowOnP4.RenderTransform).Children[1] as RotateTransform).Angle = 90 - Alpha;
            // Assigns the Rect on the existing clip geometry, so shadowOnP4 must already have a
            // Clip set.
            shadowOnP4.Clip.Rect = GetShadowOnP4Clip();
            shadowOnP4.Opacity = GetShadowsOpacity();

            (((TransformGroup)shadowUnderPage3.RenderTransform).Children[0] as RotateTransform).Angle = GetBeta();
            (((TransformGroup)shadowUnderPage3.RenderTransform).Children[1] as TranslateTransform).X = GetShadowUnderPage3HPosition();
            // The shadow under page three stays fully opaque, unlike the other shadows.
            shadowUnderPage3.Opacity = 1;
        }
        #endregion

        private void HideMenuIfOpen()
        {
            // Selection is switched off before a page turn, so the selection menu does not stay
            // over a page that is moving.
            if (isSelectionEnabled && selectionMenuDispatcher != null)
            {
                DisableSelection();
            }
        }

        private void StartAnimationForward()
        {
            HideMenuIfOpen();
            // The turn is queued rather than started at once. The flipping check and the percent
            // reset happen when the queue runs the action, not when the gesture ends.
            PageFlipping.QueueDispatcher.Current.AddToPageTurningQueue(() =>
            {
                if (!IsPageFlippingAllowed)
                {
                    // Without the curl the forward turn begins from a fixed percent of 52,
                    // whatever the drag reached.
                    percent = 52;
                }

                GetStoryboardFwd().Begin();
            });
        }

        private void StartAnimationBack()
        {
            HideMenuIfOpen();

            PageFlipping.QueueDispatcher.Current.AddToPageTurningQueue(() =>
            {
                if (!IsPageFlippingAllowed)
                {
                    // Without the curl the back turn begins from percent 0.
                    percent = 0;
                }

                GetStoryboardBk().Begin();
            });
        }

        /// <summary>
        /// See: http://msdn.microsoft.com/en-us/library/windows/apps/Hh465221.aspx
        /// </summary>
        private void PointerReleasedHandler(object sender, PointerRoutedEventArgs e)
        {
            if (holded)
            {
                holded = false;
            }

            e.Handled = true;
            // Clearing isHolding ends any hold in progress. HoldingTimeoutHandler itself checks
            // contact through IsInContact.
            isHolding = false;
        }

        /// <summary>
        /// See: http://msdn.microsoft.com/en-us/library/windows/apps/Hh465221.aspx
        /// </summary>
        private void PointerPressedHandler(object sender, PointerRoutedEventArgs e)
        {
            e.Handled = true;
            // A mouse must be held for 600 ms and other pointer types for 500 ms before selection
            // starts.
            HoldingTimeoutHandler(sender as Grid, e, (e.Pointer.PointerDeviceType == Windows.Devices.Input.PointerDeviceType.Mouse ? 600 : 500));
        }

        /// <summary>
        /// See: http://msdn.microsoft.com/en-us/library/windows/apps/Hh465221.aspx
        /// </summary>
        private void ManipulationStartedHandler(object sender, ManipulationStartedRoutedEventArgs e)
        {
            // While selection is on, drags do not turn pages, so the start point is not recorded.
            if(isSelectionEnabled)
            {
                return;
            }

            isHolding = false;
            start = e.Position.X;
            startY = e.Position.Y;
            // The region where the drag starts decides which direction ManipulationDeltaHandler
            // allows.
            startRegion = GetActionRegion(e.Position);
        }

        /// <summary>
        /// Waits for the timeout on a background task. It then checks that the pointer is still in
        /// contact and within 10 units of its press point, as measured by GetTouchLengthTo. If so,
        /// it turns on selection through the main view's dispatcher, because UI elements must be
        /// touched on the UI thread. Any exception along the way is caught and dropped, so no hold
        /// selection happens.
        /// </summary>
        private  async void HoldingTimeoutHandler(Grid block, PointerRoutedEventArgs e,double timeOut)
        {
            bool result;

            try
            {
                result = await System.Threading.Tasks.Task<bool>.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep((int)(timeOut));

                    return true;
                });

                if (result)
                {
                    var distance = GetTouchLengthTo(block, e.GetCurrentPoint(block).Position);

                    if (distance <= 10 && e.Pointer.IsInContact)
                    {
                        await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                        {
                            e.Handled = true;

                            EnableSelectionAndShowMenu(block, GetPointOnPage(block, e.GetCurrentPoint(block).Position), e.GetCurrentPoint(PositionReference).Position);

                        });
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private UIElement PositionReference
        {
            get
            {
                // Portrait lays out a single page, so the touch point is taken relative to
                // page2Panel; landscape uses the whole mainGrid.
                return IsPortrait ? page2Panel : mainGrid as UIElement;
            }
        }

        /// <summary>
        /// Order matters here. The menu is shown, then line areas are loaded from the page's parent
        /// StackPanel, then the word under the touch is selected, and only then is selection
        /// enabled and drawn.
        /// </summary>
        private void EnableSelectionAndShowMenu(Grid panel, Point menuPoint, Point touchPointrelatedToMainGrid)
        {
            menuPoint = GetSelectionMenuPoint(menuPoint);
            GetSelectionMenuDispatcher().ShowMenu(menuPoint.X, menuPoint.Y);
            LoadLinesAreas(panel.Parent as StackPanel);
            SelectWord(panel, touchPointrelatedToMainGrid);

            EnableSelection();

            FillSelections();
        }

        private Point GetSelectionMenuPoint(Point originalPoint)
        {

            // Keeps the menu inside the content. X is capped at three quarters of the width, plus
            // the side margin of the centred content, minus room for the menu. Example in
            // landscape: mainGrid 1000 wide inside a 1366 frame gives depth 183 and a cap of 750 +
            // 183 - 150 = 783, so X 900 becomes 783.
            var width = !IsPortrait ? mainGrid.ActualWidth : WindowRect.Width;
            var depth = ((Windows.UI.Xaml.Window.Current.Content as Frame).ActualWidth - width) / 2;
            var currentWidth = ((width / 4) * 3) + depth - (IsPortrait ? 350 : 150); //0.75*width + depth - count_menu_size
            if (originalPoint.X > currentWidth)
            {
                originalPoint.X = currentWidth;
            }

            // Lifts the menu 90 units above the touch so the finger does not cover it.
            originalPoint.Y -= 90;

            return originalPoint;
        }

        /// <summary>
        /// See: http://msdn.microsoft.com/en-us/library/windows/apps/Hh465221.aspx
        /// </summary>
        private void ManipulationDeltaHandler(object sender, ManipulationDeltaRoutedEventArgs e)
        {
            if (isSelectionEnabled)
            {
                return;
            }
            var current = e.Position.X;
            var currentY = e.Position.Y;

            var delta = start - current;
            var deltaY = startY - currentY;

            isHolding = false;

            // The first qualifying move fixes the direction. A drag leftward from the right page
            // begins a forward turn, and once isMovingLeft is set, later moves keep turning
            // forward even if the finger reverses.
            if ((startRegion == BookRegions.RightPage && delta > 0) || isMovingLeft)
            {
                // At the end of the book a forward turn does not start, so no flags are set.
                if (!isMovingLeft && IsBookEnd())
                {
                    return;
                }

                if (!isMovingLeft)
                {
                    // For forward turns the flipping check is made once, at the start, and kept
                    // for the rest of the gesture.
                    animationAllowed = IsPageFlippingAllowed;
                    OnPageTurningStarted();
                }

                isMovingLeft = true;

                // Maps drag distance to percent. Example: integrity 800 gives a divisor of 10, so
                // a 200-unit drag is percent 20. A drag back past the start point gives a negative
                // percent.
                var value = integrity / 80;
                percent = delta / value;

                if (animationAllowed)
                {
                    Set3rdPagePosition();
                }
            }
            else if ((startRegion == BookRegions.LeftPage && delta < 0 || isMovingRight))
            {
                // The first backward step resets the cached grid and swaps the pages, so the
                // previous spread sits under the curl before drawing begins.
                if (!isMovingRight)
                {
                    if (IsBookStart())
                    {
                        return;
                    }

                    currentGrid = null;
                    SwitchPagesBeforeMovingBack();
                    OnPageTurningStarted();
                }

                isMovingRight = true;

                var value = integrity / 80;
                // A back turn starts near the fully turned end (LastPercent - 5) and falls as the
                // drag grows. Unlike the forward branch, IsPageFlippingAllowed is checked on each
                // step.
                percent = (LastPercent - 5) - Math.Abs(delta) / value;

                if (IsPageFlippingAllowed)
                {
                    Set3rdPagePosition();
                }
            }
        }

        /// <summary>
        /// Swaps which third-type page is Current and which is Previous, then shows the previous
        /// first and second pages. The previous spread is then in place beneath the page that curls
        /// back.
        /// </summary>
        private void SwitchPagesBeforeMovingBack()
        {
            var p3_current = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Current);
            var p3_prev = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Previous);

            PageDispatcher.Current.SetPagePosition(p3_current, PageDispatcher.PagePositions.Previous);
            PageDispatcher.Current.SetPagePosition(p3_prev, PageDispatcher.PagePositions.Current);

            var p1_prev = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Previous);
            var p2_prev = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Previous);

            PageDispatcher.Current.SetVisibility(true, p1_prev);
            PageDispatcher.Current.SetVisibility(true, p2_prev);
        }

        /// <summary>
        /// See: http://msdn.microsoft.com/en-us/library/windows/apps/Hh465221.aspx
        /// </summary>
        private void ManipulationCompletedHandler(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            // Ends the gesture. The direction flags are cleared before the animation is queued, so
            // the next drag starts fresh, and animationAllowed is cleared for the next forward
            // turn.
            animationAllowed = false;
            if (isMovingLeft)
            {
                isMovingLeft = false;
                StartAnimationForward();
            }
            else if (isMovingRight)
            {
                isMovingRight = false;
                StartAnimationBack();
            }
        }

        /// <summary>
        /// Builds one keyframe per whole percent, from startPercent up to and including
        /// LastPercent, spaced 7 ms apart. Example: starting at 40, percent 41 is at 7 ms and
        /// percent 42 at 14 ms. The handler sets the percent field on each call, so the field ends
        /// at the last value sampled.
        /// </summary>
        private List<SplineDoubleKeyFrame> GetFramesForPageTranslateXFwd(double startPercent, PositionDefiningHandler aquisitionFunction)
        {
            var list = new List<SplineDoubleKeyFrame>();
            GetRotationStartTimeFwd(startPercent);

            list.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0)),
                Value = aquisitionFunction(startPercent)
            });

            for (var i = startPercent + 1; i < LastPercent + 1; i++)
            {
                list.Add(new SplineDoubleKeyFrame
                {
                    Value = aquisitionFunction(i),
                    KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, ((int)(i - startPercent) * 7)))
                });
            }

            return list;
        }

        /// <summary>
        /// NOT USE for forward animation
        /// </summary>
        private List<SplineDoubleKeyFrame> GetFramesForPageTranslateBk(double startPercent, PositionDefiningHandler aquisitionFunction)
        {
            var list = new List<SplineDoubleKeyFrame>();
            GetRotationStartTimeFwd(startPercent);

            list.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0)),
                Value = aquisitionFunction(startPercent)
            });

            // Counts down and stops above 0. Example: starting at 5 gives frames for 5, 4, 3, 2
            // and 1 at 0, 7, 14, 21 and 28 ms.
            for (var i = startPercent - 1; i > 0; i--)
            {
                list.Add(new SplineDoubleKeyFrame
                {
                    Value = aquisitionFunction(i),
                    KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, ((int)(startPercent - i) * 7)))
                });
            }

            return list;
        }

        /// <summary>
        /// Returns how far the start percent lies from the rotation start, in time units. time is
        /// startPercent scaled by period / mult, rounded. When startPercent is at most 49 and time
        /// does not exceed period, the result is period - time; otherwise it is time - period.
        /// </summary>
        private int GetRotationStartTimeFwd(double startPercent)
        {
            var period = timePeriodBeforeRotationFwd;
            var mult = rotationStartPercent;

            var time = Math.Round((double)startPercent / ((double)mult / (double)period));
            if (startPercent <= 49 && (int)time <= period)
            {
                return period - (int)time;
            }
            else
            {
                return ((int)time) - period;
            }
        }

        private bool IsPageFlippingAllowed
        {
            get
            {
                // Checks run in order. With no landscape transition, flipping is off. A landscape
                // view outside simple mode is always allowed.
                if (Nornelin.Settings.ContentSettings.Instance.LandscapeTransition.Equals(Nornelin.Transitions.PageTransitions.None))
                {
                    return false;
                }

                if (!Nornelin.Settings.ContentSettings.Instance.SimpleModeIsOn && !IsPortrait)
                {
                    return true;
                }

                const double maxAspectRatio = 1.7786458333333333;
                const double minAspectRatio = 1.3333333333333333;
                const double maxSize = 1366;

                // Ratio of the long side to the short side: window height over width in portrait,
                // and control width over height otherwise.
                var aspectRatio = (IsPortrait ? WindowRect.Height : Width) / (IsPortrait ? WindowRect.Width : Height);

                if (!IsPortrait)
                {
                    // In landscape an unusual ratio or a width above 1366 turns flipping off only
                    // in simple mode at 100% display scale.
                    if (aspectRatio > maxAspectRatio || aspectRatio < minAspectRatio || Width > maxSize)
                    {
                        if (Nornelin.Settings.ContentSettings.Instance.SimpleModeIsOn
                            && Windows.Graphics.Display.DisplayProperties.ResolutionScale == Windows.Graphics.Display.ResolutionScale.Scale100Percent)
                        {
                            return false;
                        }
                    }
                }

                if (IsPortrait)
                {
                    // In portrait the same bounds, with height checked against 1366, turn flipping
                    // off at 100% scale whatever the mode.
                    if (aspectRatio > maxAspectRatio || aspectRatio < minAspectRatio || Height > maxSize)
                    {
                        if (Windows.Graphics.Display.DisplayProperties.ResolutionScale == Windows.Graphics.Display.ResolutionScale.Scale100Percent)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }
    }
}
