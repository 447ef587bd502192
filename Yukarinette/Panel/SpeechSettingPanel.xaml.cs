/*
 * The panel shown before recognition starts. It gives its buttons the theme style of the running
 * edition and lets the user rebuild the credits window, either as a normal window or as a window
 * laid over another chosen window. Loading and Closing only log.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Yukarinette.VWindow;

namespace Yukarinette.Panel
{
    /// <summary>
    /// SpeechSettingPanel.xaml の相互作用ロジック（音声認識の開始前）
    /// </summary>
    public partial class SpeechSettingPanel : UserControl, IPanelInterface
    {
        VMainWindow Owner { get; set; }

        public SpeechSettingPanel(VMainWindow owner)
        {
            YukarinetteLogger.Instance.Debug("start.");

            InitializeComponent();
            Owner = owner;

            // The edition checks run in this order and the first match wins. With no match, the
            // buttons keep the style set in XAML.
            if (Common.IsGynoid())
            {
                MicOnButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                CreditsNormalButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                CreditsTransportButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
            }
            else if (Common.IsTsuina())
            {
                MicOnButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                CreditsNormalButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                CreditsTransportButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
            }
            else if (Common.IsZunda())
            {
                MicOnButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                CreditsNormalButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                CreditsTransportButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        public void Loading(object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");
            YukarinetteLogger.Instance.Debug("end.");
        }

        public void Closing(object sender, CancelEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 字幕ウィンドウを通常のウィンドウで作り直す
        /// </summary>
        private void CreditsNormalButton_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // The current credits window is closed before a new one is shown, so only one exists
            // at a time.
            CreditsWindowController.Instance.CreditsClose();
            CreditsWindowController.Instance.ShowNormal();
            // IsFollow is set after ShowNormal, and set to false, the opposite of the transport
            // case.
            CreditsWindowController.Instance.IsFollow = false;

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 選んだウィンドウに重ねる字幕ウィンドウに作り直す
        /// </summary>
        private void CreditsTransportButton_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // A zero handle means the user cancelled the selection; the method then returns before
            // closing anything, so the current credits window stays.
            IntPtr hWnd = RecognitionWindow.GetOtherWindowHwnd();
            if (IntPtr.Zero == hWnd)
            {
                YukarinetteLogger.Instance.Info("window select cancel.");
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            CreditsWindowController.Instance.CreditsClose();
            // The chosen window's handle is passed on, and IsFollow is set to true after the
            // window is shown.
            CreditsWindowController.Instance.ShowTransport(hWnd);
            CreditsWindowController.Instance.IsFollow = true;

            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
