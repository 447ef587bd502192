/*
 * Draws a grip pattern of light grey horizontal lines across the canvas and shows a
 * vertical-resize cursor while the mouse moves over it. The pattern is rebuilt from scratch on
 * load and again on every size change, using the current ActualWidth and ActualHeight, so the
 * lines always fit the latest size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// DragAndDropCanvas.xaml の相互作用ロジック
    /// </summary>
    public partial class DragAndDropCanvas : Canvas
    {
        private SolidColorBrush _LineBrush;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DragAndDropCanvas()
        {
            InitializeComponent();
            // One brush is created here and shared by every line drawn, instead of one per line.
            _LineBrush = new SolidColorBrush(Color.FromRgb(192, 192, 192));
        }

        /// <summary>
        /// LineDraw
        /// </summary>
        private void LineDraw()
        {
            // The old lines are removed first, so redrawing after a resize does not stack a new
            // set on top of the previous one.
            Children.Clear();

            int startY = 4;
            // Lines sit 4 pixels apart starting at y=4, but when (height - 2) leaves remainder 1
            // modulo 4 the start moves up to 3. For example, ActualHeight 15 gives 13 % 4 = 1, so
            // lines are drawn at 3, 7 and 11.
            if (1 == (ActualHeight - 2) % 4)
            {
                startY -= 1;
            }

            for (int y = startY; y < ActualHeight - 2; y += 4)
            {
                Line line = new Line()
                {
                    X1 = 6,
                    X2 = ActualWidth - 6,
                    Y1 = y,
                    Y2 = y,
                    Stroke = _LineBrush,
                    StrokeThickness = 1,
                    SnapsToDevicePixels = true,
                };
                // Aliased edges together with device-pixel snapping keep each 1-pixel line sharp
                // instead of blurred across two pixel rows.
                line.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
                Children.Add(line);
            }
        }

        /// <summary>
        /// Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            LineDraw();
        }

        /// <summary>
        /// SizeChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LineDraw();
        }

        /// <summary>
        /// マウスカーソル形状の変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Mouse.SetCursor(Cursors.SizeNS);
        }
    }
}
