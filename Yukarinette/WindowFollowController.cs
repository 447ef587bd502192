/*
 * Keeps the credits window over another window's client area by resizing it on every WPF render
 * frame. Start makes the credits window ignore mouse hits by adding WS_EX_TRANSPARENT to its
 * extended style, then subscribes to CompositionTarget.Rendering. Stop and Dispose unsubscribe,
 * and Dispose also drops the window so that a late frame does nothing. Each frame reads the
 * target's client rectangle, converts its origin to screen coordinates, scales it by the DPI value
 * and passes the result to SetWindowSize. A failed lookup or an empty client area clears
 * IsFollowCredits and skips that frame.
 */
using Yukarinette.VWindow;
using System;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows;
using Yukarinette.Data;

namespace Yukarinette
{
    /// <summary>
    /// ウィンドウ追従コントローラ
    /// </summary>
    public class WindowFollowController : IDisposable
    {
        /// <summary>クレジットウィンドウ</summary>
        private CreditsWindow _Window;

        /// <summary>ハンドル</summary>
        private IntPtr _hWnd;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WindowFollowController(CreditsWindow window, IntPtr hWnd)
        {
            _Window = window;
            _hWnd = hWnd;
        }

        /// <summary>
        /// イベント設定
        /// </summary>
        public void Start()
        {
            // The native handle is zero until the window's native window exists, so Start belongs
            // after the window has been shown.
            var handle = new WindowInteropHelper(_Window).Handle;
            int ExtendedStyle = Win32Api.GetWindowLong(handle, Win32Api.GWL_EXSTYLE);
            // OR-ing keeps the existing extended style bits and only adds transparency to mouse
            // hits.
            Win32Api.SetWindowLong(handle, Win32Api.GWL_EXSTYLE, ExtendedStyle | Win32Api.WS_EX_TRANSPARENT);
            CompositionTarget.Rendering += CompositionTarget_Rendering;
            return;
        }

        /// <summary>
        /// イベント解除
        /// </summary>
        public void Stop()
        {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            return;
        }

        /// <summary>
        /// リソース開放
        /// </summary>
        public void Dispose()
        {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            _Window = null;
            return;
        }

        /// <summary>
        /// レンダリングイベント
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (null == _Window)
            {
                return;
            }

            try
            {
                Win32Api.RECT rc;
                rc = new Win32Api.RECT();
                // GetClientRect returns 0 on failure; the follow flag is then cleared and this
                // frame is skipped.
                if (0 == Win32Api.GetClientRect(_hWnd, out rc))
                {
                    FlagManager.Instance.IsFollowCredits = false;
                    return;
                }
                // A client area with zero height or zero width also clears the follow flag.
                if (0 == (rc.Bottom - rc.Top))
                {
                    FlagManager.Instance.IsFollowCredits = false;
                    return;
                }
                if (0 == (rc.Right - rc.Left))
                {
                    FlagManager.Instance.IsFollowCredits = false;
                    return;
                }

                Win32Api.POINT p = new Win32Api.POINT();
                p.X = rc.Left;
                p.Y = rc.Top;
                Win32Api.ClientToScreen(_hWnd, out p);

                // The rectangle pairs the screen position of the client origin with the client
                // area's size, both still in device pixels.
                Rect r = new Rect(p.X, p.Y, rc.Right - rc.Left, rc.Bottom - rc.Top);
                Point dpi = Common.GetDpi();
                // Divides each axis by the value from Common.GetDpi: with 1.5 on both axes, a
                // 1200x900 area at 300,150 becomes 800x600 at 200,100.
                r.Transform(new Matrix(1d / dpi.X, 0d, 0d, 1d / dpi.Y, 0d, 0d));
                _Window.SetWindowSize(r);
            }
            catch (Exception)
            {
                // Any exception in a frame is dropped, so the render handler stays attached and
                // the next frame tries again.
                return;
            }
        }
    }
}
