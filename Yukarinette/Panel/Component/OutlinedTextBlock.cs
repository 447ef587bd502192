/*
 * Draws text with an outline. It builds a FormattedText that wraps and centres to the available
 * width, turns it into geometry, and paints the stroke first and the fill over it. Text and
 * StrokeThickness change the size, so they trigger a new measure; Fill and Stroke only trigger a
 * redraw. The four font properties take TextElement's properties as an inheriting owner, so they
 * follow the surrounding font the way a TextBlock does.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// 縁取りした文字を表示します。
    /// </summary>
    public class OutlinedTextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(OutlinedTextBlock), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill", typeof(Brush), typeof(OutlinedTextBlock), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(OutlinedTextBlock), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(OutlinedTextBlock), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// These static fields depend on TextElementOwner only through a method call, so their
        /// place among the field initializers does not matter.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty = TextElementOwner(System.Windows.Documents.TextElement.FontFamilyProperty);
        public static readonly DependencyProperty FontSizeProperty = TextElementOwner(System.Windows.Documents.TextElement.FontSizeProperty);
        public static readonly DependencyProperty FontWeightProperty = TextElementOwner(System.Windows.Documents.TextElement.FontWeightProperty);
        public static readonly DependencyProperty FontStyleProperty = TextElementOwner(System.Windows.Documents.TextElement.FontStyleProperty);

        private static DependencyProperty TextElementOwner(DependencyProperty property)
        {
            // Keeps TextElement's default value, and adds Inherits and AffectsMeasure so an
            // ancestor's font change reaches this element and resizes it.
            return property.AddOwner(typeof(OutlinedTextBlock), new FrameworkPropertyMetadata(property.DefaultMetadata.DefaultValue, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure));
        }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        public Brush Stroke { get { return (Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get { return (double)GetValue(StrokeThicknessProperty); } set { SetValue(StrokeThicknessProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }

        /// <summary>
        /// Rebuilt in both measure and arrange; OnRender draws whatever the last of these built.
        /// </summary>
        private FormattedText _Text;

        /// <summary>
        /// 表示する文字を幅に合わせて折り返して作ります。
        /// </summary>
        private FormattedText CreateText(double width)
        {
            var text = new FormattedText(Text ?? "", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretches.Normal), FontSize, Fill,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Wraps only when the width is finite and larger than the stroke. For example, width
            // 200 with stroke 4 wraps at 196, and an infinite width during measure gives one
            // unwrapped, left-aligned line.
            if (!double.IsInfinity(width) && width > StrokeThickness)
            {
                text.MaxTextWidth = width - StrokeThickness;
                text.TextAlignment = TextAlignment.Center;
            }
            return text;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _Text = CreateText(availableSize.Width);
            // The full stroke thickness is added to each dimension because half of it lies outside
            // the glyphs on each side.
            return new Size(_Text.WidthIncludingTrailingWhitespace + StrokeThickness, _Text.Height + StrokeThickness);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _Text = CreateText(finalSize.Width);
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_Text == null)
            {
                return;
            }
            // Shifting by half the stroke keeps the outer half of the outline inside the element.
            // With stroke 4 the origin is (2,2), matching the 4 added in MeasureOverride.
            var origin = new Point(StrokeThickness / 2, StrokeThickness / 2);
            var geometry = _Text.BuildGeometry(origin);
            // The outline is drawn first and the fill on top, so the fill covers the inner half of
            // the stroke and only the outer edge shows.
            drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness) { LineJoin = PenLineJoin.Round }, geometry);
            drawingContext.DrawGeometry(Fill, null, geometry);
        }
    }
}
