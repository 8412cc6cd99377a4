/*
 * Sets the stacking order and Y rotation of a page grid for the place it holds, and finds the grid
 * currently in a given place. SetPagePlace stores the place in an attached property, and
 * GetPageByPlace reads that property back to match pages. Pages are therefore looked up by the
 * value SetPagePlace last stored on them.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Nornelin.Controls.PageFlipping
{
    public class FlippingProcessor
    {
        /// <summary>
        /// Expects the grid to have at least two children and a PlaneProjection. Only Current
        /// raises the grid itself to z-index 1, so it stacks above Next and Previous grids in the
        /// same parent. Previous is turned 180 degrees around Y, and both of its children share
        /// z-index 1.
        /// </summary>
        public static void SetPagePlace(Grid panel, PagePlace place) {
            panel.SetValue(FlippingProperties.PagePlaceProperty, place);
            if (place == PagePlace.Next) {
                Canvas.SetZIndex(panel, 0);
                Canvas.SetZIndex(panel.Children[0], 1);
                Canvas.SetZIndex(panel.Children[1], 0);
                (panel.Projection as PlaneProjection).RotationY = 0;
            }
            else if (place == PagePlace.Current) {
                Canvas.SetZIndex(panel, 1);
                Canvas.SetZIndex(panel.Children[0], 1);
                Canvas.SetZIndex(panel.Children[1], 0);
                (panel.Projection as PlaneProjection).RotationY = 0;
            }
            else if (place == PagePlace.Previous) {
                Canvas.SetZIndex(panel, 0);
                Canvas.SetZIndex(panel.Children[0], 1);
                Canvas.SetZIndex(panel.Children[1], 1);
                (panel.Projection as PlaneProjection).RotationY = 180;
            }
        }

        public static Grid GetPageByPlace(PagePlace place, Grid[] pages) {
            // Returns the first grid when no grid holds the requested place, so a caller gets a
            // page even when nothing matches. An empty array throws here.
            Grid page = pages[0];
            foreach (Grid p in pages)
                if ((PagePlace)p.GetValue(FlippingProperties.PagePlaceProperty) == place) {
                    page = p;
                    break;
                }
            return page;
        }
    }
}
