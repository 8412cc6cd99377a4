/*
 * Describes one layout element: its type, XAML text, font, padding, size and children, plus a
 * cached measured size and an untyped custom value. Clone copies every property except Margin. It
 * shares the Children list and other reference objects with the original instead of copying them.
 * GetComputedSize measures lazily and treats a 0x0 cache as not yet measured. ResetComputedSize
 * clears the cache so the next call measures again. UpdateXamlFromChildrenXaml rebuilds Xaml from
 * each child's Xaml, so the children's Xaml must be current before it is called.
 */
using Reader.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Reader.Shared.Objects
{
    public class FrameworkElementXaml
    {
        /// <summary>
        /// Untyped extra value, read back through GetCustomValueOrDefault; null means it is unset.
        /// </summary>
        private object customValue;
        /// <summary>
        /// Cached measured size; 0x0 means it has not been measured yet.
        /// </summary>
        private Size computedSize;

        public FrameworkElementXaml Clone()
        {
            var clone = new FrameworkElementXaml
            {
                Xaml = this.Xaml,
                FontName = this.FontName,
                FontSize = this.FontSize,
                FontStyle = this.FontStyle,
                FontWeight = this.FontWeight,
                Padding = this.Padding,
                Type = this.Type,
                Value = this.Value,
                DataContext = this.DataContext,
                EndsWidthHyphen = this.EndsWidthHyphen,
                Children = this.Children,
                Width = this.Width,
                Height = this.Height,
                IsTitleLine = this.IsTitleLine,
                HorizontalAlignment = this.HorizontalAlignment,
                Tag = this.Tag,
                Foreground = this.Foreground,
                IsLink = this.IsLink
            };
            // Carries over the cached size and custom value, so the clone does not need to be
            // measured again.
            clone.SetComputedSize(this.computedSize);
            clone.SetCustomValue(this.customValue);
            return clone;
        }

        public SolidColorBrush Foreground
        {
            get;
            set;
        }

        public bool IsLink { get; set; }

        public string Tag
        {
            get;
            set;
        }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public void UpdateXamlFromChildrenXaml()
        {
            // Child XAML strings are passed to UpdateChildren in the same order as the Children
            // list.
            var listChilds = new List<string>();

            foreach (var child in Children)
            {
                listChilds.Add(child.Xaml);
            }
            this.Xaml = XamlBuilder.UpdateChildren(this.Xaml, listChilds.ToArray());
        }
        public valueType GetCustomValueOrDefault<valueType>(valueType defaultValue)
        {
            // The unboxing cast throws if the stored type differs from valueType. For example, an
            // int stored here and read as double fails.
            if (customValue != null)
                return (valueType)customValue;
            return defaultValue;
        }

        public void SetCustomValue(object value)
        {
            customValue = value;
        }

        public double Width { get; set; }

        public double Height { get; set; }
        public List<FrameworkElementXaml> Children { get => children; set => children = value; }

        public int EndsWidthHyphen { get; set; }

        public int IsTitleLine { get; set; }

        public object DataContext { get; set; }

        public string Xaml { get; set; }

        public Type Type { get; set; }

        public string FontName { get; set; }

        public double FontSize { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }

        public string Value { get; set; }

        public Thickness Padding { get; set; }

        public Thickness Margin { get; set; }

        public void SetComputedSize(Size size)
        {
            computedSize = size;
        }

        public void ResetComputedSize()
        {
            // A default Size is 0x0, which GetComputedSize treats as unmeasured.
            computedSize = new Size();
        }

        public Size GetComputedSize()
        {
            // A size measured as exactly 0x0 is measured again on every call. Types other than
            // TextBlock and Image keep 0x0.
            if (computedSize.Width == 0 && computedSize.Height == 0)
            {
                if (Type == typeof(TextBlock))
                {
                    var size = StringMeasuring.StringMeasuringProcessor.Current.GetWordSize(FontName, FontSize, FontStyle, FontWeight, Value);
                    // Only horizontal padding is added. For example, a word measured 40x16 with
                    // padding left 2 and right 3 is cached as 45x16.
                    size.Width += Padding.Left + Padding.Right;
                    computedSize = size;
                }
                else if (Type == typeof(Image))
                {
                    computedSize = new Size(this.Width, this.Height);
                }
            }
            return computedSize;
        }

        /// <summary>
        /// Starts as an empty list, so UpdateXamlFromChildrenXaml works before any children are
        /// assigned.
        /// </summary>
        List<FrameworkElementXaml> children = new List<FrameworkElementXaml>();
    }
}
