/*
 * Keeps a single shared registry of curl-control pages and places each page on screen by its role.
 * AddPage tags a page with a type and a position. It then calls SetPagePosition, which shifts the
 * page's parent horizontally through SetVisibility and sets that parent's Canvas z-order. GetPage
 * later finds a page by the same type and position tags. Each page's parent must be a UIElement
 * whose RenderTransform is a TransformGroup with a TranslateTransform as its first child.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using Windows.Foundation; 
using Windows.UI.Xaml; 
using Windows.UI.Xaml.Controls; 
using Windows.UI.Xaml.Media; 
using Windows.UI.Xaml.Media.Animation;

namespace Nornelin.Controls.Curl
{
    public class PageDispatcher
    {
        private static PageDispatcher current = new PageDispatcher();
        private PageDispatcher() { }
        public static PageDispatcher Current { get { return current; } }
        /// <summary>
        /// Replaces the shared instance with an empty one, so pages added before this call are no
        /// longer reachable through Current.
        /// </summary>
        public static void CreateNew()
        {
            current = new PageDispatcher();
        }

        List<UIElement> pages = new List<UIElement>();
        public static DependencyProperty PagePositionProperty = DependencyProperty.Register("PagePositionProperty", typeof(PagePositions), typeof(UIElement), new PropertyMetadata(null));
        public static DependencyProperty PageTypeProperty = DependencyProperty.Register("PageTypeProperty", typeof(PageTypes), typeof(UIElement), new PropertyMetadata(null));
        public static DependencyProperty PageContentProperty = DependencyProperty.Register("PageContentProperty", typeof(ValueType), typeof(UIElement), new PropertyMetadata(null));
        public static DependencyProperty PageIndexProperty = DependencyProperty.Register("PageIndexProperty", typeof(int), typeof(UIElement), new PropertyMetadata(null));
        /// <summary>
        /// The stored index is the page's place in the list. For example, the third page added gets
        /// index 2.
        /// </summary>
        public void AddPage(UIElement page, PageTypes type, PagePositions position)
        {
            page.SetValue(PageTypeProperty, type);
            SetPagePosition(page, position);
            pages.Add(page);
            pages[pages.Count - 1].SetValue(PageIndexProperty, pages.Count - 1);
        }
        public valueType GetPage<valueType>(PageTypes type, PagePositions position)
        {
            // Pages are checked in the order they were added, so the earliest page with a matching
            // type and position is returned.
            var assignedPages = pages.Where((UIElement page) => ((PageTypes)page.GetValue(PageTypeProperty)).Equals(type) && ((PagePositions)page.GetValue(PagePositionProperty)).Equals(position));
            if (assignedPages.Count() > 0)
            {
                return (valueType)(object)assignedPages.First();
            }
            return (valueType)(object)null;
        }
        public void SetVisibility(bool visible, UIElement element)
        {
            UIElement parent = (element as FrameworkElement).Parent as UIElement; 
            // With zero duration, the parent's X offset jumps at once to 0 when visible, or to
            // -3000 when hidden, which moves it off to the left.
            DoubleAnimation tA = new DoubleAnimation() { From = (visible == true ? -3000 : 0), To = (visible == true ? 0 : -3000), Duration=new Duration(TimeSpan.FromMilliseconds(0)) };
            Storyboard.SetTarget(tA, parent);
            Storyboard.SetTargetProperty(tA, "(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.X)");
            Storyboard sb = new Storyboard();
            sb.Children.Add(tA);
            sb.Begin();
            
        }
        
        public void SetPagePosition(UIElement page, PagePositions newPosition)
        {
            page.SetValue(PagePositionProperty, newPosition);

            // Current pages sit at z-index 3, above Next at 1. Previous pages get 5 but are
            // shifted off-screen.
            if (newPosition == PagePositions.Current)
            {

                SetVisibility(true, page);
                Canvas.SetZIndex((page as FrameworkElement).Parent as UIElement, 3);
            }
            else if (newPosition == PagePositions.Next)
            {

                SetVisibility(true, page);
                Canvas.SetZIndex((page as FrameworkElement).Parent as UIElement, 1);
            }
            else
            {

                SetVisibility(false, page);
                Canvas.SetZIndex((page as FrameworkElement).Parent as UIElement, 5);
            }
        }

        public enum PagePositions { Previous, Current, Next };
        public enum PageTypes { First, Second, Third }

    }
}
