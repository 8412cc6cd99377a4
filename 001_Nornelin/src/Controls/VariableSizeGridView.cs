/*
 * Gives each item container its own grid span and alignment, taken from the bound data item. Those
 * values are read at run time and set as attached properties for a VariableSizedWrapGrid panel.
 * Items that lack them get a one-by-one span.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Media;

namespace Nornelin.Controls
{
    public class VariableSizeGridView : GridView
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
  
            try
            {
                // Dynamic binding accepts any item type that exposes ColSpan, RowSpan,
                // HorizontalAlignment and VerticalAlignment without a shared interface. A missing
                // member throws at run time.
                var SquareItem = (dynamic)item;
                element.SetValue(VariableSizedWrapGrid.ColumnSpanProperty, SquareItem.ColSpan);
                element.SetValue(VariableSizedWrapGrid.RowSpanProperty, SquareItem.RowSpan);

                element.SetValue(HorizontalAlignmentProperty, SquareItem.HorizontalAlignment);
                element.SetValue(VerticalAlignmentProperty, SquareItem.VerticalAlignment);
            }
            catch(Exception)
            {
                // Any failure resets both spans to 1 and leaves alignment unset. For example, an
                // item that has spans but no HorizontalAlignment gets its spans overwritten to 1.
                element.SetValue(VariableSizedWrapGrid.ColumnSpanProperty, 1);
                element.SetValue(VariableSizedWrapGrid.RowSpanProperty, 1);
            }
            finally
            {
                // This is in finally, so the base class prepares the container on both the success
                // and the fallback paths.
                base.PrepareContainerForItemOverride(element, item);
            }
        }
    }
}
