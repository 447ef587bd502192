/*
 * Lets the user pick another application's top-level window; GetOtherWindowHwnd shows this window
 * modally over the whole virtual desktop and returns the chosen handle. On each render frame it
 * moves a help label with the cursor and asks UI Automation for top-level windows of other
 * processes. It then walks the z-order below itself and highlights the first of those that
 * contains the cursor. Escape closes with no target; a click closes and keeps the current one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Automation;
using System.Windows.Forms;
using System.Diagnostics;


namespace Yukarinette.VWindow
{
	/// <summary>
	/// RecognitionWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class RecognitionWindow : Window, IDisposable
	{
		/// <summary>
		/// Handle of this window, set in Window_Loaded. While it is zero, the render handler keeps
		/// the target cleared.
		/// </summary>
		private IntPtr _hWnd;
		/// <summary>
		/// Top-left of the virtual desktop from GetScreenSize, subtracted from cursor positions to
		/// get canvas coordinates.
		/// </summary>
		private Int32 _MinX;
		private Int32 _MinY;

		/// <summary>
		/// Returns IntPtr.Zero if Escape was pressed or the cursor was not over another window when
		/// clicked.
		/// </summary>
		public static IntPtr GetOtherWindowHwnd()
		{
			IntPtr hwnd = IntPtr.Zero;
			using(RecognitionWindow recognW = new RecognitionWindow()) {
				recognW.ShowDialog();
				hwnd = recognW.TargethWnd;
			}
			return hwnd;
		}

		public IntPtr TargethWnd { get; protected set; }

		private RecognitionWindow() : base()
		{
			InitializeComponent();
			_hWnd = IntPtr.Zero;
			_MinX = 0;
			_MinY = 0;
			TargethWnd = IntPtr.Zero;
			System.Windows.Rect rect = GetScreenSize();
			Top = rect.Top;
			Left = rect.Left;
			this.Width = rect.Width;
			this.Height = rect.Height;
		}
		
		/// <summary>
		/// Runs the same per-frame check outside a render event.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			CompositionTarget_Rendering(null, new EventArgs());
		}

		public void Dispose()
		{
			_hWnd = IntPtr.Zero;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			_hWnd = new WindowInteropHelper(this).Handle;
			CompositionTarget.Rendering += CompositionTarget_Rendering;
			MouseHelp.Visibility = Visibility.Visible;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			CompositionTarget.Rendering -= CompositionTarget_Rendering;
		}
		
		private void Window_Click(object sender, RoutedEventArgs e)
		{
			MouseHelp.Visibility = Visibility.Hidden;
			CompositionTarget.Rendering -= CompositionTarget_Rendering;
			Close();
		}

		private void CompositionTarget_Rendering(object sender, EventArgs e)
		{
			try {
				if(Keyboard.IsKeyDown(Key.Escape)) {
					TargethWnd = IntPtr.Zero;
					MouseHelp.Visibility = Visibility.Hidden;
					CompositionTarget.Rendering -= CompositionTarget_Rendering;
					Close();
					return;
				}
				if(IntPtr.Zero == _hWnd) {
					TargethWnd = IntPtr.Zero;
					return;
				}
				
				System.Windows.Point DpiInfo = Common.GetDpi();
				// Converts cursor pixels to WPF units: at a DPI factor of 1.5, pixel 1500 becomes
				// 1000.
				Double x = System.Windows.Forms.Cursor.Position.X / DpiInfo.X;
				Double y = System.Windows.Forms.Cursor.Position.Y / DpiInfo.Y;
				// The 15-unit offset keeps the label beside the cursor rather than under it.
				Canvas.SetTop(MouseHelp, y - _MinY + 15d);
				Canvas.SetLeft(MouseHelp, x - _MinX + 15d);

				Int32 MyId = 0;
				using(Process prc = Process.GetCurrentProcess()) {
					MyId = prc.Id;
				}
				AndCondition andCondition = new AndCondition(
					new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window),
					new NotCondition(new PropertyCondition(AutomationElement.ProcessIdProperty, MyId)));

				AutomationElementCollection results = AutomationElement.RootElement.FindAll(TreeScope.Children, andCondition);

				// Starts just below this overlay in z-order, so the first match is the topmost
				// window under the cursor.
				IntPtr children = Win32Api.GetWindow(_hWnd, Win32Api.GW_HWNDNEXT);
				
				while(IntPtr.Zero != children) {
					foreach(AutomationElement ae in results) {
						if(children.ToInt32() == ae.Current.NativeWindowHandle){
							System.Windows.Rect bRect = ae.Current.BoundingRectangle;
							// Scales the automation bounds by the DPI factor into the same units
							// as x and y.
							bRect.Transform(new Matrix(1.0D/DpiInfo.X, 0.0D, 0.0D, 1.0D/DpiInfo.Y, 0.0D, 0.0D));
							if((bRect.Left <= x && bRect.Right >= x) && (bRect.Top <= y && bRect.Bottom >= y)){
								// Same window as last frame: returning skips relayout of the
								// highlight.
								if(TargethWnd.ToInt32() == ae.Current.NativeWindowHandle) {
									return;
								}
								// Subtracting Left and Top converts desktop coordinates into this
								// window's canvas.
								Canvas.SetLeft(TargetWindowBlock, bRect.X - Left);
								Canvas.SetTop(TargetWindowBlock, bRect.Y - Top);
								TargetWindowBlock.Width = bRect.Width;
								TargetWindowBlock.Height = bRect.Height;
								TargetWindowName.Text = ae.Current.Name;
								TargetWindowBlock.Visibility = Visibility.Visible;
								TargethWnd = new IntPtr(ae.Current.NativeWindowHandle);
								return;
							}
						}
					}
					children = Win32Api.GetWindow(children, Win32Api.GW_HWNDNEXT);
				}
				TargethWnd = IntPtr.Zero;
				TargetWindowName.Text = "";
				TargetWindowBlock.Visibility = Visibility.Hidden;
				
			} catch(Exception) {
				// Any exception clears the target rather than escaping the frame handler.
				TargethWnd = IntPtr.Zero;
				TargetWindowName.Text = "";
				TargetWindowBlock.Visibility = Visibility.Hidden;
			}
		}
		
		/// <summary>
		/// Unions all monitor bounds, starting from the primary size at the origin. A 1920x1080
		/// primary plus a 1280x1024 monitor at -1280,0 gives (-1280, 0, 3200, 1080).
		/// </summary>
		private System.Windows.Rect GetScreenSize()
		{
			Int32 MinX = 0;
			Int32 MinY = 0;
			Int32 MaxX = Screen.PrimaryScreen.Bounds.Width;
			Int32 MaxY = Screen.PrimaryScreen.Bounds.Height;
			foreach(Screen disp in Screen.AllScreens){
				MinX = ((disp.Bounds.X < MinX)) ? disp.Bounds.X : MinX;
				MinY = ((disp.Bounds.Y < MinY)) ? disp.Bounds.Y : MinY;
				Int32 MonX = disp.Bounds.Width + disp.Bounds.X;
				MaxX = ((MonX > MaxX)) ? MonX : MaxX;
				Int32 MonY = disp.Bounds.Height + disp.Bounds.Y;
				MaxY = ((MonY > MaxY)) ? MonY : MaxY;
			}
			_MinX = MinX;
			_MinY = MinY;
			return new System.Windows.Rect(MinX, MinY, MaxX - MinX, MaxY - MinY);
		}
	}
}
