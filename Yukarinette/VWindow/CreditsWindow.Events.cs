/*
 * Event handlers for the credits caption window. When CreditsTopMost is on, clicking the window
 * activates the owner window again, and so does owner activation when AutoClick is set. Key
 * presses are swallowed. If the owner is deactivated while CreditsTopMost is off, the window
 * closes. On close it detaches from the owner's events and clears the active flag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Yukarinette.Data;

namespace Yukarinette.VWindow
{
    /// <summary>
    /// CreditsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CreditsWindow
    {
        protected override void OnClosed(System.EventArgs e)
        {
            if (null != Owner)
            {
                // Deactivated is detached only while IsCreditsActive is set, and the flag is
                // cleared along with it.
                if (FlagManager.Instance.IsCreditsActive)
                {
                    Owner.Deactivated -= Owner_Deactivated;
                    FlagManager.Instance.IsCreditsActive = false;
                }
                Owner.Activated -= Owner_Activated;
            }
            base.OnClosed(e);
        }

        /// <summary>ウィンドウクリック</summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            if (null == Owner)
            {
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            IntPtr hWnd = new WindowInteropHelper(Owner).Handle;
            if (ConfigManager.Instance.Data.CreditsTopMost)
            {
                // Activates the owner, so a click on the top-most credits window does not leave
                // the focus on the credits window.
                Win32Api.ActiveWindow(hWnd);
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>ウィンドウキー押下</summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            // Every key is marked handled, so no key input reaches the window's content.
            e.Handled = true;
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>ウィンドウボタンクリック</summary>
        private void WindowButton_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            if (null == Owner)
            {
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            IntPtr hWnd = new WindowInteropHelper(Owner).Handle;
            if (ConfigManager.Instance.Data.CreditsTopMost)
            {
                Win32Api.ActiveWindow(hWnd);
            }
            YukarinetteLogger.Instance.Debug("end.");
        }


        /// <summary>親ウィンドウアクティブ</summary>
        private void Owner_Activated(object sender, System.EventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            if (ConfigManager.Instance.Data.AutoClick)
            {
                // Reuses the click handler with null arguments, which is possible because that
                // handler reads neither argument.
                WindowButton_Click(null, null);
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>親ウィンドウデアクティブ</summary>
        private void Owner_Deactivated(object sender, System.EventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            if (!ConfigManager.Instance.Data.CreditsTopMost)
            {
                // Without top-most mode, the captions close as soon as the owner loses focus, and
                // closing runs OnClosed above.
                Close();
            }
            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
