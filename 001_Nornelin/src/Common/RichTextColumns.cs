using System;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Markup;

namespace Nornelin.Common
{
	/// <summary>
	/// Lays out a RichTextBlock in columns side by side: the content is the first column, and
	/// while text is left over, a further column made from ColumnTemplate (a
	/// RichTextBlockOverflow) takes it up.
	/// </summary>
	[ContentProperty(Name = "RichTextContent")]
	public sealed class RichTextColumns : Panel
	{
		public static readonly DependencyProperty RichTextContentProperty =
			DependencyProperty.Register("RichTextContent", typeof(RichTextBlock), typeof(RichTextColumns), new PropertyMetadata(null, ResetOverflowLayout));

		public static readonly DependencyProperty ColumnTemplateProperty =
			DependencyProperty.Register("ColumnTemplate", typeof(DataTemplate), typeof(RichTextColumns), new PropertyMetadata(null, ResetOverflowLayout));

		public RichTextColumns()
		{
			this.HorizontalAlignment = HorizontalAlignment.Left;
		}

		public RichTextBlock RichTextContent
		{
			get { return (RichTextBlock)GetValue(RichTextContentProperty); }
			set { SetValue(RichTextContentProperty, value); }
		}

		public DataTemplate ColumnTemplate
		{
			get { return (DataTemplate)GetValue(ColumnTemplateProperty); }
			set { SetValue(ColumnTemplateProperty, value); }
		}

		private static void ResetOverflowLayout(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var columns = (RichTextColumns)d;
			columns.Children.Clear();
			columns.InvalidateMeasure();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			if (this.RichTextContent == null)
				return new Size(0, 0);
			if (this.Children.Count == 0)
				this.Children.Add(this.RichTextContent);

			double maxWidth = 0;
			double maxHeight = 0;
			bool hasOverflow = true;
			int index = 0;
			while (hasOverflow && maxWidth < availableSize.Width && this.ColumnTemplate != null)
			{
				UIElement column;
				if (index < this.Children.Count)
				{
					column = this.Children[index];
				}
				else
				{
					var overflow = (RichTextBlockOverflow)this.ColumnTemplate.LoadContent();
					var previous = this.Children[index - 1];
					if (previous is RichTextBlock)
						((RichTextBlock)previous).OverflowContentTarget = overflow;
					else
						((RichTextBlockOverflow)previous).OverflowContentTarget = overflow;
					this.Children.Add(overflow);
					column = overflow;
				}
				column.Measure(new Size(Math.Max(availableSize.Width - maxWidth, 0), availableSize.Height));
				maxWidth += column.DesiredSize.Width;
				maxHeight = Math.Max(maxHeight, column.DesiredSize.Height);
				hasOverflow = column is RichTextBlock ? ((RichTextBlock)column).HasOverflowContent : ((RichTextBlockOverflow)column).HasOverflowContent;
				index++;
			}
			if (this.ColumnTemplate == null)
			{
				this.RichTextContent.Measure(availableSize);
				return this.RichTextContent.DesiredSize;
			}
			return new Size(maxWidth, maxHeight);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			double left = 0;
			foreach (UIElement column in this.Children)
			{
				column.Arrange(new Rect(left, 0, column.DesiredSize.Width, finalSize.Height));
				left += column.DesiredSize.Width;
			}
			return finalSize;
		}
	}
}
