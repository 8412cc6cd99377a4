/*
 * Drives a page-curl reader's layout and the geometry of its turning page. Resize first restores a
 * fixed 1000 by 500 base layout with ResetSize. ChangeControlSize then derives horizontal and
 * vertical multipliers from that base and scales the grids, clips, transforms and shadow sizes by
 * them, mostly by multiplying the values already set. UpdatePageContentBk turns one page backward:
 * it rotates the page panels through the dispatcher's previous, current and next positions,
 * re-lays out the panels that become previous, and saves the new start index. The remaining
 * helpers compute curl angles and offsets from a shared percent field, which the overloads taking
 * a percent set before the parameterless versions read it.
 */
namespace Nornelin.Controls.Curl
{
    using System;
    using System.Linq;
    using Windows.Foundation;
    using Windows.UI;
    using Windows.UI.Core;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Documents;
    using Windows.UI.Xaml.Media;
    using Nornelin.Controls.PageFlipping;
    using Reader.Functional.Processors;

    public sealed partial class ReaderComponent : UserControl
    {
        /// <summary>
        /// Turns the reader back by one page or spread. In landscape both the first and second page
        /// panels rotate; in portrait only the second does. The panel that was at Next is reused as
        /// the new Previous and refilled backward.
        /// </summary>
        private void UpdatePageContentBk()
        {
            // Reapplies the stp2 clips from the current multipliers, which also picks up the extra
            // 20 pixels of width used in portrait.
            this.ChangeStp2ParentClip(this.vertMult, this.horMult);

            var thirdPage = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Current);
            var thirdPagePrevious = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Third, PageDispatcher.PagePositions.Previous);

            // Every panel is fetched before any SetPagePosition call, so each variable keeps
            // naming the panel it held in the old layout even after the positions are reassigned.
            var firstPageCurrent = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Current);
            var secondPageCurrent = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Current);

            var firstPagePrevious = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Previous);
            var secondPagePrevious = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Previous);

            var firstPageNext = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.First, PageDispatcher.PagePositions.Next);
            var secondPageNext = PageDispatcher.Current.GetPage<StackPanel>(PageDispatcher.PageTypes.Second, PageDispatcher.PagePositions.Next);

            if (!this.IsPortrait)
            {
                // Rotation: old Previous becomes Current, old Current becomes Next, and old Next
                // wraps around to become Previous.
                PageDispatcher.Current.SetPagePosition(firstPagePrevious, PageDispatcher.PagePositions.Current);
                PageDispatcher.Current.SetPagePosition(firstPageCurrent, PageDispatcher.PagePositions.Next);
                PageDispatcher.Current.SetPagePosition(firstPageNext, PageDispatcher.PagePositions.Previous);
            }

            PageDispatcher.Current.SetPagePosition(secondPagePrevious, PageDispatcher.PagePositions.Current);
            PageDispatcher.Current.SetPagePosition(secondPageCurrent, PageDispatcher.PagePositions.Next);
            PageDispatcher.Current.SetPagePosition(secondPageNext, PageDispatcher.PagePositions.Previous);

            if (!this.IsPortrait)
            {
                // Order matters: secondPageNext, now the previous second page, is filled backward
                // from the start of the new current first page. Its resulting formatting info then
                // seeds the backward fill of firstPageNext, now the previous first page.
                this.calculator.ChangePageContent(secondPageNext, LogicalDirection.Backward, (FormattingInfo)firstPagePrevious.GetValue(FlippingProperties.AdditionalInfoProperty));
                this.calculator.ChangePageContent(firstPageNext, LogicalDirection.Backward, (FormattingInfo)secondPageNext.GetValue(FlippingProperties.AdditionalInfoProperty));
                // The third page layer gets a copy of the new current first page.
                this.calculator.CopyPage(firstPagePrevious, thirdPagePrevious);
            }
            else
            {
                // In portrait a single page is shown, so the new previous page is laid out
                // backward from the new current second page's formatting info.
                this.calculator.ChangePageContent(secondPageNext, LogicalDirection.Backward, (FormattingInfo)secondPagePrevious.GetValue(FlippingProperties.AdditionalInfoProperty));

                if (this.IsThirdPageTransparentInPortrait)
                {
                    // The copy into the third page layer happens only when that layer is
                    // transparent in portrait.
                    this.calculator.CopyPage(secondPageNext, thirdPagePrevious);
                }
            }

            // The page whose start index is saved is the new current left page in landscape and
            // the new current single page in portrait.
            StackPanel saveInd = !this.IsPortrait ? firstPagePrevious : secondPagePrevious;
            // The stored value is one greater than the PageStartIndex passed to
            // OnPageStartIndexChanged on the next line.
            this.SaveCurrentIndexToLocalState(((FormattingInfo)saveInd.GetValue(FlippingProperties.AdditionalInfoProperty)).PageStartIndex + 1);
            this.OnPageStartIndexChanged(((FormattingInfo)saveInd.GetValue(FlippingProperties.AdditionalInfoProperty)).PageStartIndex);
        }

        public void Resize(Size newSize)
        {
            // Must run before ChangeControlSize: most Change methods multiply the current values,
            // so without restoring the base layout first, repeated resizes would compound the
            // scaling.
            this.ResetSize();
            this.isOriginalAspectRatio = (newSize.Width / newSize.Height) == 1.63013698630137;
            // In portrait the control is one page wide and shows the second of the two pages:
            // mainGrid lies one page to its left.
            this.Width = IsPortrait ? newSize.Width / 2 : newSize.Width;
            this.Height = newSize.Height;
            this.mainGrid.Margin = new Thickness(this.Width - newSize.Width, 0, 0, 0);
            // newSize is the full two-page size even in portrait, so the multipliers always
            // compare the full width against the 1000-pixel base.
            this.ChangeControlSize(newSize);
            this.calculator.ChangeSize(newSize.Width, newSize.Height);
            this.Set3rdPagePosition();
            this.Hide3rdPageShadows();
            // Places the footer 25 pixels above the bottom edge; a height of 800 gives a top
            // margin of 775.
            this.FooterMargin = new Thickness(0, this.Height - 25, 0, 0);
        }

        private void ResetSize()
        {
            // Base values match a 1000 by 500 layout with two 500-pixel page columns;
            // AdjustVariablesSize later scales these fields by the multipliers.
            this.k4 = 500;
            this.k4V = 500;
            this.shadowOnP4Width = 100;
            this.integrity = 1000;

            // mainGrid
            this.mainGrid.Width = 1000;
            this.mainGrid.Height = 500;
            this.mainGrid.Clip.Rect = new Rect(0, -250, 1000, 750);
            this.pageOneTwoGrid.Width = 1000;
            this.pageOneTwoGrid.Height = 500;
            this.pageOneTwoGrid.ColumnDefinitions[0].Width = new GridLength(500);
            this.pageOneTwoGrid.ColumnDefinitions[1].Width = new GridLength(500);

            // stp2Parent, stp2pParent, stp2nParent
            var stp2ParentClipRect = new Rect(-143, 0, 613, 950);
            // All three page-2 clip geometries get the same rectangle and the same rotation
            // centre, the second child of each clip's TransformGroup.
            foreach (var clip in new RectangleGeometry[] { this.Page2ParentClip, this.Page2PParentClip, this.Page2NParentClip })
            {
                clip.Rect = stp2ParentClipRect;
                ((RotateTransform)((TransformGroup)clip.Transform).Children[1]).CenterX = 500;
                ((RotateTransform)((TransformGroup)clip.Transform).Children[1]).CenterY = 500;
            }

            this.pageThreeHolderGrid.Width = 1000;
            this.pageThreeHolderGrid.Height = 500;
            this.pageThreeHolderGrid.ColumnDefinitions[0].Width = new GridLength(500);
            this.pageThreeHolderGrid.ColumnDefinitions[1].Width = new GridLength(500);
            // Base clip and rotation centre of the third page holder;
            // ChangePageThreeHolderGridSize scales these by the multipliers.
            this.pageThreeHolderGrid.Clip.Rect = new Rect(0, 0, 1000, 800);
            ((this.pageThreeHolderGrid.Clip.Transform as TransformGroup).Children[1] as RotateTransform).CenterX = 1000;
            ((this.pageThreeHolderGrid.Clip.Transform as TransformGroup).Children[1] as RotateTransform).CenterY = 500;
            this.shadowUnderPage3.Width = 500;
            this.shadowUnderPage3.Height = 500;
            ((this.shadowUnderPage3.RenderTransform as TransformGroup).Children[1] as TranslateTransform).X = -50;

            this.page3TopShadowsGroup.Clip.Rect = new Rect(0, 0, 600, 500);
            ((this.page3TopShadowsGroup.Clip.Transform as TransformGroup).Children[0] as RotateTransform).CenterX = 500;
            ((this.page3TopShadowsGroup.Clip.Transform as TransformGroup).Children[0] as RotateTransform).CenterY = 500;
            ((this.page3TopShadowsGroup.Clip.Transform as TransformGroup).Children[1] as TranslateTransform).X = 4;
            ((this.page3TopShadowsGroup.Clip.Transform as TransformGroup).Children[1] as TranslateTransform).Y = 33;
            ((this.page3TopShadowsGroup.RenderTransform as TransformGroup).Children[1] as RotateTransform).CenterX = 500;
            ((this.page3TopShadowsGroup.RenderTransform as TransformGroup).Children[1] as RotateTransform).CenterY = 500;

            this.page3TopShadowsGroupInt.Clip.Rect = new Rect(0, 0, 500, 700);

            this.page3ShadowLight.Width = 150;
            this.page3ShadowLight.Height = 500;
            ((this.page3ShadowLight.RenderTransform as TransformGroup).Children[0] as TranslateTransform).X = 199;
            ((this.page3ShadowLight.RenderTransform as TransformGroup).Children[0] as TranslateTransform).Y = -40;
            ((this.page3ShadowLight.RenderTransform as TransformGroup).Children[2] as ScaleTransform).ScaleY = 1.25;

            this.shadowOnP4Grid.Clip.Rect = new Rect(0, 0, 500, 500);
            this.shadowOnP4.Width = 100;
            ((this.shadowOnP4.RenderTransform as TransformGroup).Children[1] as RotateTransform).CenterX = 100;

            this.page3Panel.Width = 500;
            this.page3Panel.Height = 500;
        }

        private void SizeChangedHandler(object sender, SizeChangedEventArgs e)
        {
        }

        private void ChangeControlSize(Size newSize)
        {
            // The multipliers are taken while mainGrid still has its reset 1000 by 500 size, so
            // they must be computed before ChangeMainGridSize overwrites it. A new size of 1600 by
            // 800 gives horMult 1.6 and vertMult 1.6.
            this.vertMult = this.GetSizeMultiplier(newSize.Height, this.mainGrid.Height);
            this.horMult = this.GetSizeMultiplier(newSize.Width, this.mainGrid.Width);

            // Scales the geometry fields first, because later code reads k4, k4V and
            // shadowOnP4Width from them.
            this.AdjustVariablesSize(this.vertMult, this.horMult);
            this.ChangeMainGridSize(newSize, this.vertMult, this.horMult);

            this.ChangePageOneTwoGridSize(newSize, this.vertMult, this.horMult);
            this.ChangePageThreeHolderGridSize(newSize, this.vertMult, this.horMult);

            this.ChangeShadowUnderPage3Size(this.vertMult, this.horMult);
            this.ChangePage3TopShadowsGroupSize(this.vertMult, this.horMult);
            this.ChangePage3TopShadowsGroupIntSize(this.vertMult, this.horMult);
            this.ChangePage3ShadowLightSize(this.vertMult, this.horMult);
            this.ChangePage3ShadowTopLightSize(this.vertMult, this.horMult);
            this.ChangePage3ShadowDarkSize(this.vertMult, this.horMult);

            this.ChangePageFourGridSize(this.vertMult, this.horMult);
            this.ChangeShadowOnP4GridSize(this.vertMult, this.horMult);
            this.ChangeShadowOnP4Size(this.vertMult, this.horMult);
            this.ChangePage3PanelSize(this.vertMult, this.horMult);
            // Unlike most Change methods, this one computes from constants rather than by
            // multiplying existing values.
            this.ChangeStp2ParentClip(this.vertMult, this.horMult);
        }

        private void ChangeControlSize(SizeChangedEventArgs e)
        {
            this.ChangeControlSize(e.NewSize);
        }

        private void AdjustVariablesSize(double vertMult, double horMult)
        {
            // With horMult 1.6, k4 goes from 500 to 800 and shadowOnP4Width from 100 to 160.
            this.k4 *= horMult;
            this.k4V *= vertMult;
            this.shadowOnP4Width *= horMult;
            this.integrity *= horMult;
        }

        private void ChangeMainGridSize(Size newSize, double vertMult, double horMult)
        {
            this.mainGrid.Width = newSize.Width;
            this.mainGrid.Height = newSize.Height;
            // The clip keeps its left edge at 0 while its top offset, width and height scale; the
            // base rectangle (0, -250, 1000, 750) at a multiplier of 1.6 becomes (0, -400, 1600,
            // 1200).
            this.mainGrid.Clip.Rect = new Rect(0, this.mainGrid.Clip.Rect.Y * vertMult, this.mainGrid.Clip.Rect.Width * horMult, this.mainGrid.Clip.Rect.Height * vertMult);
        }

        private void ChangeStp2ParentClip(double vertMult, double horMult)
        {
            // With horMult 1.6 in landscape the rectangle starts at x = -104 and is 920 wide; in
            // portrait it is 940 wide. The height is 650 times vertMult.
            var stp2ParentClipRect = new Rect(-65 * horMult, 0, 575 * horMult + (!this.IsPortrait ? 0 : 20), 650 * vertMult);
            this.stp2Parent.Clip.Rect = stp2ParentClipRect;
            this.stp2pParent.Clip.Rect = stp2ParentClipRect;
            this.stp2nParent.Clip.Rect = stp2ParentClipRect;
        }

        private void ChangePageOneTwoGridSize(Size newSize, double vertMult, double horMult)
        {
            // Set directly from the new size and split into two equal columns, so this does not
            // depend on the reset values.
            this.pageOneTwoGrid.Width = newSize.Width;
            this.pageOneTwoGrid.Height = newSize.Height;
            this.pageOneTwoGrid.ColumnDefinitions[0].Width = new GridLength(newSize.Width / 2);
            this.pageOneTwoGrid.ColumnDefinitions[1].Width = new GridLength(newSize.Width / 2);
        }

        private void ChangePageThreeHolderGridSize(Size newSize, double vertMult, double horMult)
        {
            // Cumulative scaling; it relies on ResetSize having restored width 1000, height 500
            // and columns of 500.
            this.pageThreeHolderGrid.Width *= horMult;
            this.pageThreeHolderGrid.Height *= vertMult;
            this.pageThreeHolderGrid.ColumnDefinitions[0].Width = new GridLength(this.pageThreeHolderGrid.ColumnDefinitions[0].Width.Value * horMult);
            this.pageThreeHolderGrid.ColumnDefinitions[1].Width = new GridLength(this.pageThreeHolderGrid.ColumnDefinitions[1].Width.Value * horMult);
            this.pageThreeHolderGrid.Clip.Rect = new Rect(0, 0, this.pageThreeHolderGrid.Clip.Rect.Width * horMult, this.pageThreeHolderGrid.Clip.Rect.Height * vertMult);
            ((this.pageThreeHolderGrid.Clip.Transform as TransformGroup).Children[1] as RotateTransform).CenterX = ((this.pageThreeHolderGrid.Clip.Transform as TransformGroup).Children[1] as RotateTransform).CenterX * horMult;
            ((this.pageThreeHolderGrid.Clip.Transform as TransformGroup).Children[1] as RotateTransform).CenterY = ((this.pageThreeHolderGrid.Clip.Transform as TransformGroup).Children[1] as RotateTransform).CenterY * vertMult;
        }

        private void ChangePage3PanelSize(double vertMult, double horMult)
        {
            this.page3Panel.Width *= horMult;
            this.page3Panel.Height *= vertMult;
        }

        private void ChangeShadowUnderPage3Size(double vertMult, double horMult)
        {
            this.shadowUnderPage3.Width *= horMult;
            this.shadowUnderPage3.Height *= vertMult;
            var shadowUnderPage3TranslateTransform = (this.shadowUnderPage3.RenderTransform as TransformGroup).Children[1] as TranslateTransform;
            // Only the horizontal offset scales: the base X of -50 becomes -80 at horMult 1.6.
            shadowUnderPage3TranslateTransform.X *= horMult;
        }

        private void ChangePage3TopShadowsGroupSize(double vertMult, double horMult)
        {
            // The clip's left and top stay at 0 while its width and height scale.
            this.page3TopShadowsGroup.Clip.Rect = new Rect(0, 0, this.page3TopShadowsGroup.Clip.Rect.Width * horMult, this.page3TopShadowsGroup.Clip.Rect.Height * vertMult);
            var clipRotate = (this.page3TopShadowsGroup.Clip.Transform as TransformGroup).Children[0] as RotateTransform;
            clipRotate.CenterX *= horMult;
            clipRotate.CenterY *= vertMult;
            var clipTranslate = (this.page3TopShadowsGroup.Clip.Transform as TransformGroup).Children[1] as TranslateTransform;
            clipTranslate.X *= horMult;
            var translate1 = (this.page3TopShadowsGroup.Clip.Transform as TransformGroup).Children[1] as TranslateTransform;
            // clipTranslate and translate1 refer to the same TranslateTransform. X is scaled, but
            // Y is increased by vertMult instead of scaled, so the base 33 becomes 34.6 at
            // vertMult 1.6.
            translate1.Y += 1 * vertMult;
            var renderRotate = (this.page3TopShadowsGroup.RenderTransform as TransformGroup).Children[1] as RotateTransform;
            renderRotate.CenterX *= horMult;
            renderRotate.CenterY *= vertMult;
        }

        private void ChangePage3TopShadowsGroupIntSize(double vertMult, double horMult)
        {
            this.page3TopShadowsGroupInt.Clip.Rect = new Rect(0, 0, this.page3TopShadowsGroupInt.Clip.Rect.Width * horMult, this.page3TopShadowsGroupInt.Clip.Rect.Height * vertMult);
        }

        private void ChangePage3ShadowLightSize(double vertMult, double horMult)
        {
            this.page3ShadowLight.Width *= horMult;
            this.page3ShadowLight.Height *= vertMult;
            var renderTranslate = (this.page3ShadowLight.RenderTransform as TransformGroup).Children[0] as TranslateTransform;
            renderTranslate.X *= horMult;
            renderTranslate.Y *= vertMult;
            var renderScale = (this.page3ShadowLight.RenderTransform as TransformGroup).Children[2] as ScaleTransform;
            // The vertical scale is multiplied as well, so the base 1.25 becomes 2.0 at vertMult
            // 1.6.
            renderScale.ScaleY *= vertMult;
        }

        private void ChangePage3ShadowTopLightSize(double vertMult, double horMult)
        {
        }

        private void ChangePage3ShadowDarkSize(double vertMult, double horMult)
        {
        }

        private void ChangePageFourGridSize(double vertMult, double horMult)
        {
        }

        private void ChangeShadowOnP4GridSize(double vertMult, double horMult)
        {
            // Scales the base 500 by 500 clip of the shadow grid.
            this.shadowOnP4Grid.Clip.Rect = new Rect(0, 0, this.shadowOnP4Grid.Clip.Rect.Width * horMult, this.shadowOnP4Grid.Clip.Rect.Height * vertMult);
        }

        private void ChangeShadowOnP4Size(double vertMult, double horMult)
        {
            // Width and rotation centre scale together, from 100 to 160 at horMult 1.6, so the
            // shadow keeps rotating about its right edge.
            this.shadowOnP4.Width *= horMult;
            var renderRotate = (this.shadowOnP4.RenderTransform as TransformGroup).Children[1] as RotateTransform;
            renderRotate.CenterX *= horMult;
        }

        private double GetSizeMultiplier(double newValue, double previousValue)
        {
            // Returns new size over base size. A new size of 0 gives 0, which the next Resize
            // recovers from because ResetSize restores the base values.
            return newValue / previousValue;
        }

        private double LastPercent
        {
            get
            {
                // Upper bound on the curl percent; Percent clamps the shared field to at most this
                // value.
                return 55;
            }
        }

        private double Percent
        {
            get
            {
                // The clamp writes back into the field, so after any read the field stays in the
                // range 0 to 55.
                if (this.percent > this.LastPercent)
                {
                    this.percent = this.LastPercent;
                }
                else if (this.percent < 0)
                {
                    this.percent = 0;
                }

                return this.percent;
            }
        }

        /// <summary>
        /// Sets the shared percent and reads Alpha, so later parameterless getters see this percent
        /// too.
        /// </summary>
        private double GetAlpha(double percent)
        {
            this.percent = percent;
            return this.Alpha;
        }

        private double Alpha // in degrees
        {
            get
            {
                // Below 35 percent the angle stays at 80 degrees. From there it grows by 0.6
                // degrees per percent and is capped at 90.
                double startPercent = 35;
                double startAlpha = 80;

                if (this.Percent < startPercent)
                {
                    return startAlpha;
                }

                double d1 = 0.6;
                // Counting from 34 makes 35 percent give 80.6. 40 percent gives 6 × 0.6 = 3.6, so
                // 83.6 degrees.
                double d2 = (this.Percent - (startPercent - 1)) * d1;

                // The cap is hit once Percent is about 50.67, so 55 percent gives exactly 90
                // degrees.
                if (d2 > (90 - startAlpha))
                {
                    d2 = (90 - startAlpha);
                }

                return startAlpha + d2;
            }
        }

        /// <summary>
        /// With k4V 500 and Alpha 80, sin 80° ≈ 0.9848 gives about 507.7.
        /// </summary>
        private double GetG1()
        {
            return this.k4V / Math.Sin(this.ToRadians(this.Alpha));
        }

        private double GetK1(double percent)
        {
            this.percent = percent;
            return this.GetK1();
        }

        /// <summary>
        /// Grows 10 × horMult per percent up to 50 percent and stays flat after that: at horMult 1,
        /// 20 percent gives 200 and 55 percent gives 500.
        /// </summary>
        private double GetK1()
        {
            if (this.Percent <= 50)
            {
                return (10 * this.horMult) * this.Percent;
            }
            else
            {
                return (10 * this.horMult) * 50;
            }
        }

        private double ToRadians(double degree)
        {
            return Math.PI * degree / 180.0;
        }

        /// <summary>
        /// Equals K1 − k4V / tan(Alpha). At 20 percent, horMult 1 and k4V 500: 200 − 88.2 ≈ 111.8.
        /// </summary>
        private double GetK3()
        {
            var cosAlpha = Math.Cos(this.ToRadians(this.Alpha));
            var g1cosAlpha = this.GetG1() * cosAlpha;

            return this.GetK1() - g1cosAlpha;
        }

        private double GetBeta()
        {
            // Twice Alpha subtracted from 180: Alpha 80 gives 20 degrees and Alpha 90 gives 0.
            return 180 - this.Alpha - this.Alpha;
        }

        /// <summary>
        /// Unlike the parameterless overload, this one first stores percent through GetAlpha.
        /// </summary>
        private double GetBeta(double percent)
        {
            var alpha = this.GetAlpha(percent);

            return 180 - alpha - alpha;
        }

        private double GetPage3HolderHTranslation(double percent)
        {
            this.percent = percent;
            return this.GetPage3HolderHTranslation();
        }

        private double GetPage3HolderHTranslation()
        {
            // Percent reads 0 for any stored percent at or below 0, so negative inputs also get
            // the 4000 offset; every positive percent gives 0.
            if (this.Percent == 0)
            {
                return 4000;
            }

            return 0;
        }

        private double GetK2()
        {
            var k3 = this.GetK3();
            // Equals 1000 × horMult − K3 × (1 + cos Beta). With K3 ≈ 111.8 and Beta 20: 111.8 ×
            // 1.9397 ≈ 216.9, so K2 ≈ 783.1.
            return (1000 * this.horMult) - (k3 + (k3 * Math.Cos(this.ToRadians(this.GetBeta()))));
        }

        private double GetK8()
        {
            // Negative of K3 × sin Beta: 111.8 × 0.342 ≈ 38.3, so about −38.3. It reaches 0 when
            // Beta is 0 at Alpha 90.
            return 0 - (this.GetK3() * Math.Sin(this.ToRadians(this.GetBeta())));
        }

        private double GetG2(double percent)
        {
            this.percent = percent;
            return this.GetG2();
        }

        private double GetG2()
        {
            // cos(90 − Alpha) equals sin Alpha, so K1 200 at Alpha 80 gives about −203.1.
            return 0 - (this.GetK1() / Math.Cos(this.ToRadians(90 - this.Alpha)));
        }

        private double GetK10(double percent)
        {
            this.percent = percent;
            return this.GetK10();
        }

        private double GetK10()
        {
            // Uses the scaled k4: (500 − 200) × cos 80° ≈ 52.1, returned as about −52.1.
            return 0 - ((this.k4 - this.GetK1()) * Math.Sin(this.ToRadians(90 - this.Alpha)));
        }

        private double GetK2(double percent)
        {
            this.percent = percent;
            return this.GetK2();
        }

        private double GetK8(double percent)
        {
            this.percent = percent;
            return this.GetK8();
        }

        private double GetG6()
        {
            // Half the shadow width over sin Alpha: 50 / 0.9848 ≈ 50.8 at Alpha 80.
            return (this.shadowOnP4Width / 2) / Math.Cos(this.ToRadians(90 - this.Alpha));
        }

        private double GetK11()
        {
            // With the example values: 111.8 − 50.8 ≈ 61.0.
            return this.GetK3() - this.GetG6();
        }

        private double GetK14()
        {
            // The shadow width times sin Alpha: 100 × 0.9848 ≈ 98.5 at Alpha 80, and the full
            // width at Alpha 90.
            return this.shadowOnP4Width * Math.Cos(this.ToRadians(90 - this.Alpha));
        }
    }
}
