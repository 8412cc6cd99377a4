/*
 * Builds the storyboards that animate a page curl and handles text selection on a page.
 * GetPageAnimationTasksDetails lists pairs of element and property path, each with a function that
 * turns a curl value into a property value. GetStoryboardFwd and GetStoryboardBk turn each pair
 * into keyframe animations; on completion they update the pages, move shadows aside and release
 * the page-turn queue. For selection, LoadLinesAreas caches line rectangles in lineRects,
 * SelectWord places the highlight and the two edges around one word, and edge drags clamp the edge
 * to a line, rebuild selectedLines in FillSelections and redraw the polygon from
 * GetSelectionPoints. lineRects must be loaded before any edge handler runs, and FillSelections
 * must run before GetSelectionPoints or PositionEdgeAtTheEndOrStartOfTheWord read selectedLines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Nornelin.Controls.PageFlipping;
using Nornelin.Controls.TextSelection;
using Object = System.Object;

#region Notes

// Template for displaying curled pages
// Generally pages are 'curled' to either side depending on the user interaction with the control,
// allowing 'page curling and reading effect', which is common for modern book readers.
// This template is part of this page curling functionality.

// User can also select text on a page using their pointer device or touch screen.

#endregion

namespace Nornelin.Controls.Curl
{
    public sealed partial class ReaderComponent: UserControl, INotifyPropertyChanged
    {

        #region Animation setup

        /// <summary>
        /// Each entry pairs a target element and property path with a function from a curl value to
        /// the property value, and the frame builders sample that function. The method also resets
        /// the shadowOnP4 clip rectangle every time it is called, and it fills currentGrid only on
        /// first use. It therefore has side effects and must run before the frames are sampled.
        /// </summary>
        private AnimationDetails[] GetPageAnimationTasksDetails() {

            // The details for UI element on a page which take part in 'curling' process

            if (currentGrid == null)
                currentGrid = GetCurrentGrid();

            // Set the new clip geometry for shadow under page 3
            ((RectangleGeometry) shadowOnP4.Clip).Rect = GetShadowOnP4Clip(12);

            // The property paths index fixed children of each element's TransformGroup or clip
            // transform. The element templates must keep the TranslateTransform and
            // RotateTransform children in these positions, or the animations target the wrong
            // transform.
            return new[] {
                // Page 3 holder
                new AnimationDetails {PositionDefiningFunction = GetPage3HolderHTranslation, Target = pageThreeHolderGrid, 
                    TartgetProperty = "(Grid.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.X)"},

                new AnimationDetails {PositionDefiningFunction = GetK2, Target = page3Grid, 
                    TartgetProperty = "(Grid.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.X)"},
                new AnimationDetails {PositionDefiningFunction = GetK8, Target = page3Grid,
                    TartgetProperty = "(Grid.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.Y)"},
                new AnimationDetails {PositionDefiningFunction = GetBeta, Target = page3Panel, 
                    TartgetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(RotateTransform.Angle)"},
                new AnimationDetails {PositionDefiningFunction = val => 90 - GetAlpha(val), Target = pageThreeHolderGrid, 
                    TartgetProperty = "(UIElement.Clip).(RectangleGeometry.Transform).(TransformGroup.Children)[1].(RotateTransform.Angle)"},
                new AnimationDetails {PositionDefiningFunction = val => GetG2(val) + (IsPortrait ? 12 : 7), Target = pageThreeHolderGrid, 
                    TartgetProperty = "(UIElement.Clip).(RectangleGeometry.Transform).(TransformGroup.Children)[0].(TranslateTransform.X)"},
                
                // Current page holder
                new AnimationDetails {PositionDefiningFunction = val => 90 - GetAlpha(val), Target = currentGrid, 
                    TartgetProperty = "(UIElement.Clip).(RectangleGeometry.Transform).(TransformGroup.Children)[1].(RotateTransform.Angle)"},
                new AnimationDetails {PositionDefiningFunction = val => (GetG2(val) + (IsPortrait ? (Percent < 30 ? 100 : 0) : 0)), Target = currentGrid, 
                    TartgetProperty = "(UIElement.Clip).(RectangleGeometry.Transform).(TransformGroup.Children)[0].(TranslateTransform.X)"},
                
                // Shadows under TOP pages
                new AnimationDetails {PositionDefiningFunction = val => k4 - GetK1(val) + GetPage3TopShadowsGroupHOffset(val), Target = page3TopShadowsGroup,
                    TartgetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.X)"},
                new AnimationDetails {PositionDefiningFunction = val => 90 - GetAlpha(val), Target = page3TopShadowsGroup, 
                    TartgetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[1].(RotateTransform.Angle)"},
                new AnimationDetails {PositionDefiningFunction = val => 90 - GetAlpha(val), Target = page3TopShadowsGroup,
                    TartgetProperty = "(UIElement.Clip).(RectangleGeometry.Transform).(TransformGroup.Children)[0].(RotateTransform.Angle)"},
                new AnimationDetails {PositionDefiningFunction = val => GetK10(val) - 35, Target = page3TopShadowsGroup,
                    TartgetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.Y)"},
                new AnimationDetails {PositionDefiningFunction = GetShadowsOpacity, Target = page3TopShadowsGroup,
                    TartgetProperty = "UIElement.Opacity"},
                                
                // Shadows under page 3
                new AnimationDetails {PositionDefiningFunction = val => GetK18(val) + (IsPortrait ? 27 : 35), Target = page3TopShadowsGroupInt,
                    TartgetProperty = "(UIElement.Clip).(RectangleGeometry.Transform).(TransformGroup.Children)[1].(TranslateTransform.X)"},
                new AnimationDetails {PositionDefiningFunction = val => 0 - GetK17(val) - 20, Target = page3TopShadowsGroupInt,
                    TartgetProperty = "(UIElement.Clip).(RectangleGeometry.Transform).(TransformGroup.Children)[1].(TranslateTransform.Y)"},
                new AnimationDetails {PositionDefiningFunction = val => 90 - GetAlpha(val), Target = page3TopShadowsGroupInt, 
                    TartgetProperty = "(UIElement.Clip).(RectangleGeometry.Transform).(TransformGroup.Children)[0].(RotateTransform.Angle)"},

                // Shadow under page 4
                new AnimationDetails {PositionDefiningFunction = val => GetG5(val) - 15 - GetShadowOnP4HOffset(val), Target = shadowOnP4,
                    TartgetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.X)"},
                new AnimationDetails {PositionDefiningFunction = val => 0 - GetK15(val), Target = shadowOnP4,
                    TartgetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.Y)"},
                new AnimationDetails {PositionDefiningFunction = val => 90 - GetAlpha(val), Target = shadowOnP4,
                    TartgetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[1].(RotateTransform.Angle)"},
                new AnimationDetails {PositionDefiningFunction = GetShadowsOpacity, Target = shadowOnP4,
                    TartgetProperty = "UIElement.Opacity"},

                // Shadow under page 3 animation
                new AnimationDetails {PositionDefiningFunction = GetBeta, Target = shadowUnderPage3,
                    TartgetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(RotateTransform.Angle)"},
                new AnimationDetails {PositionDefiningFunction = val => {
                    // This is a trick: in fact this function sets the percent member value which is used in GetShadowUnderPage3HPosition
                    percent = val;
                    // GetShadowUnderPage3HPosition takes no argument, so the field has to be set
                    // first. The field keeps the last value this function was called with, so
                    // percent changes as a side effect of building the frames.
                    return GetShadowUnderPage3HPosition();
                }, Target = shadowUnderPage3,
                    TartgetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[1].(TranslateTransform.X)"},
                new AnimationDetails {PositionDefiningFunction = GetShadowsOpacity, Target = shadowUnderPage3,
                    TartgetProperty = "UIElement.Opacity"}
            };

        }

        // 'Curling' to the next page
        private Storyboard GetStoryboardFwd() {

            // Define how animation items below are linked together
            var storyboard = new Storyboard();

            // Calculate the next percent value
            var nextPercent = Percent;

            // Set animation for page 3
            foreach (var anim in GetPageAnimationTasksDetails()) {
                // Each entry gets its own keyframe animation, and all of them sit as children of
                // one storyboard, so every part of the curl runs on the same timeline.
                var animationItemFwd = new DoubleAnimationUsingKeyFrames();

                // Set up the animation
                Storyboard.SetTargetProperty(animationItemFwd, anim.TartgetProperty);
                // The element object is set as the target, so no name lookup in a namescope is
                // needed.
                Storyboard.SetTarget(animationItemFwd, anim.Target);
                // nextPercent is only a copy of Percent, so the forward frames start from wherever
                // the page currently sits, for example after a partial drag.
                foreach (var animItem in GetFramesForPageTranslateXFwd(nextPercent, anim.PositionDefiningFunction))
                    animationItemFwd.KeyFrames.Add(animItem);

                // Add the animation to the storyboard
                storyboard.Children.Add(animationItemFwd);
            }

            // A new storyboard is built on each call, so this handler is attached once per
            // storyboard and runs once when that storyboard finishes.
            storyboard.Completed += AnimationFwdCompletedHandler;
            // The storyboard is returned without being started, so the caller must call Begin.
            return storyboard;
        }

        /// <summary>
        /// The order matters. The pages are swapped first, then the shadows are moved, and only
        /// then is the queue released, so a queued flip never starts on pages that are not yet
        /// updated.
        /// </summary>
        private void AnimationFwdCompletedHandler(object sender, object e) {
            UpdatePagesAfterMovingFwd();
            Hide3rdPageShadows();

            // Release the flip executing and get going with the next task, if any
            QueueDispatcher.Current.CompletePageTurningExecution();
        }

        /// <summary>
        /// Each call adds 50 to the current X translation of both shadow groups. The first child of
        /// each TransformGroup must be a TranslateTransform, because the as-cast would give null
        /// and the increment would then throw.
        /// </summary>
        private void Hide3rdPageShadows() {
            // At the end of the animation the shadows stay where they are
            // we will put them away to prevent them popping up on the opposite side of the book
            var transform = ((TransformGroup)page3TopShadowsGroup.RenderTransform).Children[0] as TranslateTransform;
            transform.X += 50;
            transform = ((TransformGroup)shadowOnP4.RenderTransform).Children[0] as TranslateTransform;
            transform.X += 50;
        }

        // 'Curling' to the previous page
        private Storyboard GetStoryboardBk() {

            // Define how animation items below are linked together
            var storyboard = new Storyboard();

            // Calculate the next percent value
            var nextPercent = Percent;

            // Set animation for page 3
            foreach (var anim in GetPageAnimationTasksDetails()) {
                // This mirrors GetStoryboardFwd except that the keyframes come from
                // GetFramesForPageTranslateBk, so it uses the same detail table and therefore the
                // same elements and property paths.
                var animationItemBk = new DoubleAnimationUsingKeyFrames();

                // Set up the animation
                Storyboard.SetTargetProperty(animationItemBk, anim.TartgetProperty);
                Storyboard.SetTarget(animationItemBk, anim.Target);
                // The backward frames also start from the current Percent, so the reverse curl
                // continues from the page's present position.
                foreach (var animItem in GetFramesForPageTranslateBk(nextPercent, anim.PositionDefiningFunction))
                    animationItemBk.KeyFrames.Add(animItem);

                // Add the animation to the storyboard
                storyboard.Children.Add(animationItemBk);
            }

            // This completion handler runs UpdatePagesAfterMovingBack instead of the forward
            // update. The rest of the clean-up is the same.
            storyboard.Completed += AnimationBkCompletedHandler;
            return storyboard;

        }

        /// <summary>
        /// The same order as the forward handler applies: pages are updated, then shadows, then the
        /// queue is released.
        /// </summary>
        private void AnimationBkCompletedHandler(object sender, object e) {
            UpdatePagesAfterMovingBack();
            Hide3rdPageShadows();

            // Release the flip executing and get going with the next task, if any
            QueueDispatcher.Current.CompletePageTurningExecution();
        }
        #endregion


        #region Text selection
        /// <summary>
        /// Rebuilds lineRects from scratch, with one entry per child of the panel, in the
        /// children's order. The typed foreach casts each child to Grid, so any child that is not a
        /// Grid throws. The layout must already be done, because the rectangles come from
        /// ActualWidth and ActualHeight.
        /// </summary>
        private void LoadLinesAreas(StackPanel linesHolder)
        {
            lineRects.Clear();
            foreach (Grid innerObject in linesHolder.Children)
            {
                lineRects.Add(new LineSelection()
                {
                    SelectedArea = GetLineRect(innerObject),
                    Line = innerObject,
                });
            }
        }

        /// <summary>
        /// Returns the line's area in PositionReference coordinates, cut at the right edge of the
        /// last TextBlock instead of the full grid width. For example, a 400-wide grid whose last
        /// TextBlock ends at 310 gives a rectangle 310 wide. A grid with no TextBlock keeps its
        /// full 400 width.
        /// </summary>
        private Rect GetLineRect(Grid element)
        {
            double maxPoint = element.ActualWidth;
            if (element.Children.Count > 0)
            {
                // The loop scans backwards, so the first TextBlock it finds is the rightmost one
                // in child order. Elements that are not TextBlocks after it are ignored.
                for (int i = element.Children.Count - 1; i > -1; i--)
                {
                    if (element.Children[i] is TextBlock)
                    {
                        TextBlock textElement = element.Children[i] as TextBlock;
                        maxPoint = textElement.TransformToVisual(element).TransformBounds(new Rect(
                            0, 0,
                            textElement.ActualWidth, textElement.ActualHeight
                            )).Right;
                        // Only the last TextBlock sets the right edge, so the scan stops here.
                        break;
                    }
                }
            }
            // The rectangle starts at the grid's own origin, so a line's selectable area always
            // begins at its left edge.
            return element.TransformToVisual(PositionReference).TransformBounds(new Rect(0, 0,
                maxPoint, element.ActualHeight));
        }

        /// <summary>
        /// Finds the first child of the line whose bounds meet a probe strip 40 wide starting at
        /// the touch X. The touch X is compared directly with PositionReference bounds, and the
        /// touch Y is ignored in favour of the line's top. If no child intersects, nothing changes.
        /// </summary>
        private void SelectWord(Grid line, Point originalPoint)
        {
            // Get the transformation matrix for the line 
            GeneralTransform lineTransform = line.TransformToVisual(PositionReference);

            Point touchPoint = originalPoint;
            double sourceX = touchPoint.X;
            double sourceY = lineTransform.TransformPoint(new Point(0, 0)).Y;

            foreach (FrameworkElement innerElement in line.Children)
            {
                // A negative touch X is clamped to 0. For example, X = -5 probes from 0 to 40
                // across the full line height.
                var srcArea = new Rect(sourceX >= 0 ? sourceX : 0, sourceY, 40, line.ActualHeight);
                var tgtArea = innerElement.TransformToVisual(PositionReference).TransformBounds(new Rect(
                    0, 0,
                    innerElement.ActualWidth, innerElement.ActualHeight));
                if (Intersects(srcArea, tgtArea))
                {
                    // Set the main selection area
                    var selectedArea = tgtArea;
                    // The four corners go in clockwise order from the top-left, giving a rectangle
                    // polygon around the chosen word.
                    TransformSelection(new[]
                    {
                        new Point(selectedArea.Left, selectedArea.Top),
                        new Point(selectedArea.Right, selectedArea.Top),
                        new Point(selectedArea.Right, selectedArea.Bottom),
                        new Point(selectedArea.Left, selectedArea.Bottom)
                    });

                    // Set START selection edge position within PositionReference element
                    var clearanceToEdgeCenter = 25;

                    // Both edges are placed 25 units left of the word boundary they mark.
                    // FillSelections adds the same 25 back when it turns edge positions into row
                    // extents, so the two constants must stay equal.
                    TranslateTransform startSelectionEdgeTranslate =
                        ((TransformGroup)startSel.RenderTransform).Children[0] as TranslateTransform;
                    startSelectionEdgeTranslate.X = selectedArea.Left - clearanceToEdgeCenter;
                    startSelectionEdgeTranslate.Y = selectedArea.Top;

                    // Set END selection edge position within PositionReference element
                    TranslateTransform endSelectionEdgeTranslate =
                        ((TransformGroup)endSel.RenderTransform).Children[0] as TranslateTransform;
                    endSelectionEdgeTranslate.X = selectedArea.Right - clearanceToEdgeCenter;
                    endSelectionEdgeTranslate.Y = tgtArea.Top;

                    // Only the first intersecting child is selected, even if the probe strip also
                    // covers a neighbour.
                    break;
                }
            }
        }

        /// <summary>
        /// Runs when a drag of an edge ends. It shows the menu, snaps the dragged edge to a word
        /// using selectedLines from the last delta, then rebuilds selectedLines and the polygon
        /// from the snapped position. Snapping must come before FillSelections, or the highlight
        /// would keep the unsnapped extent.
        /// </summary>
        private void SelectionEdgeManipulationCompletedHandler(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            // The sender must be a SelectionEdge. Otherwise the as-cast gives null and reading
            // ItemType throws.
            if ((sender as SelectionEdge).ItemType == SelectionEdge.EdgeType.Start)
            {
                // For START selection edge we show the menu over the selected text - above it
                Point sourceOffset = GetSelectionMenuPoint(
                    (sender as FrameworkElement).TransformToVisual(Window.Current.Content as Frame)
                        .TransformPoint(new Point(0, 0))); // control element considered as a menu dispatcher

                // The start edge's origin is converted to the window's Frame coordinates before
                // GetSelectionMenuPoint, so the current window content must be a Frame.
                GetSelectionMenuDispatcher().ShowMenu(sourceOffset.X, sourceOffset.Y, forceOpen: true);
            }
            else
            {
                // For the rest of edges we show the menu over the selected text - below it
                GetSelectionMenuDispatcher().ShowMenu(forceOpen: true);
            }
            
            // Position edge at the end or the start of the word
            PositionEdgeAtTheEndOrStartOfTheWord(sender as SelectionEdge);

            // Fill the included selections
            FillSelections();

            // Apply the main selection area
            TransformSelection(GetSelectionPoints());
        }

        /// <summary>
        /// Recomputes the selection on every drag delta so the highlight follows the pointer. The
        /// point is moved into PositionReference space, clamped to a text line and kept in order
        /// with the other edge, and then the edge is moved.
        /// </summary>
        private void SelectionEdgeManipulationDeltaHandler(object sender, ManipulationDeltaRoutedEventArgs e)
        {
            // If edge is moved we hide the menu
            GetSelectionMenuDispatcher().HideMenu();

            Point p = (sender as FrameworkElement).TransformToVisual(PositionReference).TransformPoint(e.Position);
            p = SetSelectionEdgeLimits(p, (sender as SelectionEdge).ItemType);
            MoveSelectionEdge(sender as FrameworkElement, p);

            // Fill the included selections
            FillSelections();
            // Apply the main selection area
            TransformSelection(GetSelectionPoints());
        }

        /// <summary>
        /// Unlike the manipulation handlers, this call does not pass forceOpen.
        /// </summary>
        private void SelectionEdgeTappedHandler(object sender, TappedRoutedEventArgs e)
        {
            // Bring the menu on tap
            GetSelectionMenuDispatcher().ShowMenu();
        }

        /// <summary>
        /// Builds one polygon outline for all selected lines. Inner points run down the right side
        /// and outer points, inserted at the front, run back up the left. For two lines A and B the
        /// result is A.TL, A.TR, A.BR, B.TR, B.BR, B.BL, B.TL, A.BL. An empty selectedLines gives
        /// an empty array.
        /// </summary>
        private Point[] GetSelectionPoints()
        {
            List<Point> innerPoints = new List<Point>();
            List<Point> outerPoints = new List<Point>();

            for (int i = 0; i < selectedLines.Count; i++)
            {
                UIElement lineContainer = selectedLines[i].Line.Parent as UIElement;
                UIElement globalContainer = PositionReference;
                // The stored area is converted into the line container's space, and each corner
                // below is mapped from there into PositionReference.
                Rect selectedArea = TransformToVisual(lineContainer).TransformBounds(selectedLines[i].SelectedArea);

                // Only the first line adds its top-left corner. Later lines add their left top and
                // bottom corners to the outer list, which builds the left-hand steps.
                if (i == 0)
                {
                    // The 1st point is start selection edge pos
                    innerPoints.Add(lineContainer.TransformToVisual(globalContainer).TransformPoint(
                        new Point(selectedArea.Left, selectedArea.Top)));
                    innerPoints.Add(lineContainer.TransformToVisual(globalContainer).TransformPoint(
                        new Point(selectedArea.Right, selectedArea.Top)));
                    innerPoints.Add(lineContainer.TransformToVisual(globalContainer).TransformPoint(
                        new Point(selectedArea.Right, selectedArea.Bottom)));
                    outerPoints.Insert(0, lineContainer.TransformToVisual(globalContainer).TransformPoint(
                        new Point(selectedArea.Left, selectedArea.Bottom)));
                }
                else
                {
                    innerPoints.Add(lineContainer.TransformToVisual(globalContainer).TransformPoint(
                        new Point(selectedArea.Right, selectedArea.Top)));
                    innerPoints.Add(lineContainer.TransformToVisual(globalContainer).TransformPoint(
                        new Point(selectedArea.Right, selectedArea.Bottom)));
                    outerPoints.Insert(0, lineContainer.TransformToVisual(globalContainer).TransformPoint(
                        new Point(selectedArea.Left, selectedArea.Top)));
                    outerPoints.Insert(0, lineContainer.TransformToVisual(globalContainer).TransformPoint(
                        new Point(selectedArea.Left, selectedArea.Bottom)));
                }
            }

            innerPoints.AddRange((IEnumerable<Point>) outerPoints);
            return innerPoints.ToArray();
        }

        /// <summary>
        /// The polygon's points are replaced, not appended to, so every call draws the whole
        /// selection again.
        /// </summary>
        private void TransformSelection(Point[] points)
        {
            // Apply the selection figure
            selectionPoligon.Points.Clear();

            foreach (var point in points)
                selectionPoligon.Points.Add(point);
        }

        /// <summary>
        /// Snaps the point's Y to the line's top and clamps X to the line's left and right edges.
        /// It then stops the edges from crossing. For example, with the start at (100, 200), an end
        /// dragged to (95, 200) becomes (110, 200).
        /// </summary>
        private Point ApplySelectionEdgeLimits(Point localPoint, Rect lineRect, SelectionEdge.EdgeType edgeType,
            UIElement localElement)
        {
            localPoint.Y = lineRect.Top;
            if (localPoint.X > lineRect.Right)
                localPoint.X = lineRect.Right;
            else if (localPoint.X < lineRect.Left)
                localPoint.X = lineRect.Left;

            // Special cases: start is lower OR end is higher
            if (edgeType == SelectionEdge.EdgeType.End)
            {
                // The other edge's origin is measured in the same line-element space as
                // localPoint, so the comparisons below are made in one coordinate system.
                Point start = startSel.TransformToVisual(localElement).TransformPoint(new Point(0, 0));
                if (localPoint.Y < start.Y)
                    localPoint.Y = start.Y;
                // On the start's row or above it, the end must stay at least 10 units right of the
                // start.
                if (localPoint.Y <= start.Y && localPoint.X <= start.X + 10)
                    localPoint.X = start.X + 10;
            }
            else if (edgeType == SelectionEdge.EdgeType.Start)
            {
                Point end = endSel.TransformToVisual(localElement).TransformPoint(new Point(0, 0));
                if (localPoint.Y > end.Y)
                    localPoint.Y = end.Y;
                // On the end's row or below it, the start must stay at least 10 units left of the
                // end.
                if (localPoint.Y >= end.Y && localPoint.X >= end.X - 10)
                    localPoint.X = end.X - 10;
            }
            return localPoint;
        }

        /// <summary>
        /// Takes the first line in lineRects whose vertical band, bounds included, contains the
        /// point. Above the first line it uses the first line, and below the last line it uses the
        /// last. The result comes back in this control's coordinates. A point lying between two
        /// line bands also comes back unchanged.
        /// </summary>
        private Point SetSelectionEdgeLimits(Point localPoint, SelectionEdge.EdgeType edgeType)
        {
            // Point is in terms of current (this) object
            foreach (LineSelection selLine in lineRects)
            {
                Point locPoint =
                    TransformToVisual(selLine.Line.Parent as FrameworkElement)
                        .TransformPoint(localPoint);
                Rect lineRect =
                    TransformToVisual(selLine.Line.Parent as FrameworkElement)
                        .TransformBounds(selLine.SelectedArea);

                // The check includes both edges, so a point exactly on a shared border matches the
                // earlier line in lineRects.
                if (locPoint.Y >= lineRect.Top && locPoint.Y <= lineRect.Bottom) {
                    // Found the right line
                    UIElement line = selLine.Line.Parent as UIElement;

                    return line.TransformToVisual(this)
                        .TransformPoint(ApplySelectionEdgeLimits(locPoint, lineRect, edgeType, line));
                }
            }

            // Otherwise set it the lowest or highest available position
            if (lineRects.Count > 0)
            {
                Point localPointFirstLine = TransformToVisual(lineRects[0].Line.Parent as FrameworkElement).TransformPoint(localPoint);
                Rect lineRectFirst = TransformToVisual(lineRects[0].Line.Parent as FrameworkElement).TransformBounds(lineRects[0].SelectedArea);

                Rect lineRectLast = TransformToVisual(lineRects[lineRects.Count - 1].Line.Parent as FrameworkElement)
                        .TransformBounds(lineRects[lineRects.Count - 1].SelectedArea);
                
                // Both the above-first and below-last tests use the point as converted for the
                // first line's container.
                if (localPointFirstLine.Y < lineRectFirst.Top)
                {
                    UIElement line = lineRects[0].Line.Parent as UIElement;
                    return line.TransformToVisual(this)
                        .TransformPoint(ApplySelectionEdgeLimits(localPointFirstLine, lineRectFirst, edgeType, line));
                }
                
                if (localPointFirstLine.Y > lineRectLast.Bottom)
                {
                    UIElement line = lineRects[lineRects.Count - 1].Line.Parent as UIElement;
                    return line.TransformToVisual(this)
                        .TransformPoint(ApplySelectionEdgeLimits(localPointFirstLine, lineRectLast, edgeType, line));
                }
            }

            // And then return with no change, which can happen only if the were no lines at all
            return localPoint;
        }

        /// <summary>
        /// Reads the edge's current TranslateTransform values, as last written by SelectWord or
        /// MoveSelectionEdge.
        /// </summary>
        private Point GetSelectionEdgePosition(FrameworkElement edge)
        {
            TranslateTransform selectionEdgeTranslate =
                ((TransformGroup)edge.RenderTransform).Children[0] as TranslateTransform;

            return new Point(selectionEdgeTranslate.X, selectionEdgeTranslate.Y);
        }

        /// <summary>
        /// Walks lineRects in order. Selection begins at the row holding the start edge, which is
        /// trimmed to start from the start X plus 25. Following rows are taken while the end edge
        /// lies below them, and the end edge's row is cut at the end X plus 25. Both edges are
        /// probed 5 units below their stored Y.
        /// </summary>
        private void FillSelections()
        {
            // This method resolves which rows to be filled.
            // It is quite simple logically but needs to take into account
            // that selection edge intersects symbols on both sides

            selectedLines.Clear();
            // With no lines cached, selectedLines stays empty, so the polygon built afterwards is
            // empty.
            if (lineRects.Count == 0)
                return;

            // The flag never resets, so rows above the start edge are never selected. Every row
            // after the start row is tested against the end edge.
            var isFirstLineDetected = false;
            const int clearanceToEdgeCenter = 25;

            Point startSelectionPos = TransformToVisual(lineRects[0].Line.Parent as UIElement)
                .TransformPoint(GetSelectionEdgePosition(startSel));
            Point endSelectionPos = TransformToVisual(lineRects[0].Line.Parent as UIElement)
                .TransformPoint(GetSelectionEdgePosition(endSel));

            foreach (var lineInformation in lineRects)
            {
                UIElement parentElement = lineInformation.Line.Parent as UIElement;
                Rect rowRect = TransformToVisual(parentElement).TransformBounds(lineInformation.SelectedArea);
                bool selectThisLine = false;

                // Check START EDGE for presence

                if (((startSelectionPos.Y + 5 >= rowRect.Top) &&
                     (startSelectionPos.Y + 5 <= rowRect.Bottom)))
                {
                    // START selection edge is in this line
                    isFirstLineDetected = true;

                    // For example, with a row from 0 to 300 and the start X at 75, the row becomes
                    // X = 100 with width 300 - 75 - 25 = 200. A start past the right end clamps
                    // the width to 0 instead of going negative.
                    var headIntersectionSize = rowRect.Right - startSelectionPos.X - clearanceToEdgeCenter;
                    if (headIntersectionSize < 0)
                        headIntersectionSize = 0;
                    rowRect.Width = headIntersectionSize;
                    rowRect.X = startSelectionPos.X + clearanceToEdgeCenter;
                    selectThisLine = true;
                }

                // Check END EDGE for presence
                if (isFirstLineDetected)
                {
                    // This test also runs on the start row, using the trimmed rectangle. With the
                    // end X at 175 on that row, the width becomes 175 - 100 + 25 = 100, so the row
                    // covers 100 to 200.
                    if (((endSelectionPos.Y + 5 >= rowRect.Top) &&
                         ((endSelectionPos.Y + 5 <= rowRect.Bottom))))
                    {
                        // END selection edge is in this line
                        rowRect.Width = endSelectionPos.X - rowRect.Left + clearanceToEdgeCenter;
                        selectThisLine = true;
                    }
                    else if (endSelectionPos.Y + 5 > rowRect.Bottom)
                    {
                        // END selection edge is NOT in this line
                        selectThisLine = true;
                    }
                }


                // The stored area is in PositionReference coordinates, which GetSelectionPoints
                // then converts back through the line container.
                if (selectThisLine)
                {
                    // Mark the line as selected
                    selectedLines.Add(new LineSelection()
                    {
                        Line = lineInformation.Line,
                        SelectedArea = parentElement.TransformToVisual(PositionReference).TransformBounds(rowRect)
                    });
                }
            }
        }

        /// <summary>
        /// Snaps the edge to the boundary of a word using the current selectedLines. The end edge
        /// goes to the right side of the last word on the last selected line, and the start edge
        /// goes to the left side of the first word on the first line. Both are offset by 25 to
        /// match the clearance used elsewhere. With no selected lines the edge stays where it is.
        /// </summary>
        private void PositionEdgeAtTheEndOrStartOfTheWord(SelectionEdge edge)
        {
            var clearanceToEdgeCenter = 25;
            if (selectedLines.Count > 0)
            {
                if (edge.ItemType == SelectionEdge.EdgeType.End)
                {
                    // Set END selection edge position within PositionReference element
                    var selectedWordArea = GetLastSelectedWordInLineRect(selectedLines[selectedLines.Count - 1].Line,
                        selectedLines[selectedLines.Count - 1].SelectedArea);
                    UIElement innerContainer = selectedLines[selectedLines.Count - 1].Line;
                    Rect rowRect = TransformToVisual(innerContainer).TransformBounds(selectedWordArea);
                    MoveSelectionEdge(edge,
                        innerContainer.TransformToVisual(this)
                            .TransformPoint(new Point(rowRect.Right - clearanceToEdgeCenter,
                                rowRect.Bottom - clearanceToEdgeCenter)));
                }
                else
                {
                    // Set START selection edge position within PositionReference element
                    var selectedWordArea = GetFirstSelectedWordInLineRect(selectedLines[0].Line,
                        selectedLines[0].SelectedArea);
                    UIElement innerContainer = selectedLines[0].Line;
                    Rect rowRect = TransformToVisual(innerContainer).TransformBounds(selectedWordArea);
                    MoveSelectionEdge(edge,
                        innerContainer.TransformToVisual(this)
                            .TransformPoint(new Point(rowRect.Left - clearanceToEdgeCenter,
                                rowRect.Bottom - clearanceToEdgeCenter)));
                }
            }
        }

        /// <summary>
        /// Writes the position straight into the edge's first TransformGroup child, which must be a
        /// TranslateTransform. GetSelectionEdgePosition reads the same values back.
        /// </summary>
        private void MoveSelectionEdge(FrameworkElement edge, Point localPoint)
        {
            TranslateTransform edgeTranslate = ((TransformGroup)edge.RenderTransform).Children[0] as TranslateTransform;
            edgeTranslate.X = localPoint.X;
            edgeTranslate.Y = localPoint.Y;
        }

        #endregion

    }
}
