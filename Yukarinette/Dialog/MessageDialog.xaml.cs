/*
 * Supplies the application's message dialog. Initialize registers a callback with
 * YukarinetteMessageDialog that builds a new MessageDialog for each request. The callback picks a
 * system sound, background and icon from the kind, shows the buttons for the button type, and
 * returns the user's choice. A named message whose flag is set in ConfigManager's DialogFlag is
 * not shown and yields true. Otherwise, ticking the dialog's checkbox sets that flag for next
 * time. The constructor is private, so windows are created only from within this class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Yukarinette.Data;
using System.Windows.Media;
using Yukarinette.Panel.Component;
using System.Media;

namespace Yukarinette.Dialog {
    /// <summary>
    /// MessageDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageDialog : Window {
        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize() {
            // The callback receives kind, name, button type, title and message, and its bool
            // return is the answer to the request.
            YukarinetteMessageDialog.Instance.SetDialog((kind, name, type, title, message) => {
                SystemSound sound = null;

                var messagedialog = new MessageDialog();
                // Each kind sets the sound and the background. WARNING and ERROR also hide the
                // info image and show their own image. An unknown kind throws before anything is
                // shown.
                switch (kind) {
                    case YukarinetteMessageDialogKindType.INFO:
                        sound = SystemSounds.Asterisk;
                        if (Common.IsGynoid()) {
                            // Next(3) returns 0, 1 or 2, and each value maps to one of the three
                            // Gynoid backgrounds, so exactly one branch sets it.
                            int rnd = new Random().Next(3);
                            if (rnd == 0) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_flower"];
                            }
                            if (rnd == 1) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_hime"];
                            }
                            if (rnd == 2) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_mikoto"];
                            }
                        } else if (Common.IsTsuina()) {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["TsuinaInfo"];
                        } else if (Common.IsZunda()) {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["ZundaInfo"];
                        } else {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["YukariInfo"];
                        }
                        break;
                    // QUESTION is handled exactly like INFO, sound and backgrounds included.
                    case YukarinetteMessageDialogKindType.QUESTION:
                        sound = SystemSounds.Asterisk;
                        if (Common.IsGynoid()) {
                            int rnd = new Random().Next(3);
                            if (rnd == 0) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_flower"];
                            }
                            if (rnd == 1) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_hime"];
                            }
                            if (rnd == 2) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_mikoto"];
                            }
                        } else if (Common.IsTsuina()) {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["TsuinaInfo"];
                        } else if (Common.IsZunda()) {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["ZundaInfo"];
                        } else {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["YukariInfo"];
                        }
                        break;
                    // The warning background differs from INFO only for the Zunda and default
                    // themes; Gynoid and Tsuina reuse their info backgrounds.
                    case YukarinetteMessageDialogKindType.WARNING:
                        sound = SystemSounds.Exclamation;
                        messagedialog.InfoImage.Visibility = Visibility.Hidden;
                        if (Common.IsGynoid()) {
                            int rnd = new Random().Next(3);
                            if (rnd == 0) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_flower"];
                            }
                            if (rnd == 1) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_hime"];
                            }
                            if (rnd == 2) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_mikoto"];
                            }
                        } else if (Common.IsTsuina()) {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["TsuinaInfo"];
                        } else if (Common.IsZunda()) {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["ZundaWran"];
                        } else {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["YukariWran"];
                        }
                        messagedialog.WarnImage.Visibility = Visibility.Visible;
                        break;
                    case YukarinetteMessageDialogKindType.ERROR:
                        // ERROR uses the Hand sound. Its Zunda background is the same one WARNING
                        // uses, and only the default theme has a separate error background.
                        sound = SystemSounds.Hand;
                        messagedialog.InfoImage.Visibility = Visibility.Hidden;
                        if (Common.IsGynoid()) {
                            int rnd = new Random().Next(3);
                            if (rnd == 0) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_flower"];
                            }
                            if (rnd == 1) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_hime"];
                            }
                            if (rnd == 2) {
                                messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["GynoidInfo_mikoto"];
                            }
                        } else if (Common.IsTsuina()) {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["TsuinaInfo"];
                        } else if (Common.IsZunda()) {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["ZundaWran"];
                        } else {
                            messagedialog.YukariPanel.Background = (Brush)messagedialog.Resources["YukariError"];
                        }
                        messagedialog.ErrorImage.Visibility = Visibility.Visible;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // Esc activates whichever button has IsCancel set. That is the OK button for OK
                // and the Cancel button for CANCEL; YESNO marks none.
                switch (type){
                    case YukarinetteMessageDialogButtonType.OK:
                        messagedialog.OkButton.IsCancel = true;
                        break;
                    case YukarinetteMessageDialogButtonType.CANCEL:
                        messagedialog.CancelButton.Visibility = Visibility.Visible;
                        messagedialog.CancelButton.IsCancel = true;
                        break;
                    // YESNO hides OK and shows Yes and No, whose handlers return true and false.
                    case YukarinetteMessageDialogButtonType.YESNO:
                        messagedialog.OkButton.Visibility = Visibility.Collapsed;
                        messagedialog.YesButton.Visibility = Visibility.Visible;
                        messagedialog.NoButton.Visibility = Visibility.Visible;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                messagedialog.Title = title;
                messagedialog.DialogTitle.Text = title;
                messagedialog.DialogMessage.Text = message;

                // result starts true, so a named message whose flag is already set returns true
                // without showing anything. A dialog closed without a result counts as false.
                bool result = true;

                // An unnamed message cannot be suppressed, so the checkbox is hidden and the
                // dialog is shown every time.
                if (string.IsNullOrWhiteSpace(name)) {
                    messagedialog.DialogFlagCheckBox.Visibility = Visibility.Collapsed;
                    sound.Play();
                    result = messagedialog.ShowDialog() ?? false;
                } else {
                    if (!ConfigManager.Instance.Data.DialogFlag.GetFlag(name)) {
                        sound.Play();
                        result = messagedialog.ShowDialog() ?? false;
                        // The flag is stored whichever button closed the dialog. Later calls with
                        // this name return true even if the user answered No or Cancel.
                        if (messagedialog.DialogFlagCheckBox.IsChecked ?? false) {
                            ConfigManager.Instance.Data.DialogFlag.SetFlag(name);
                        }
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private MessageDialog() {
            InitializeComponent();
            Title = Common.AppTitle;
            Owner = Application.Current?.MainWindow;

            // Themes other than the three checked keep the styles and panel background defined in
            // XAML.
            if (Common.IsGynoid()) {
                LeftSidePanel.Background = Common.SystemColor;
                OkButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                CancelButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                YesButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                NoButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
            } else if (Common.IsTsuina()) {
                LeftSidePanel.Background = Common.SystemColor;
                OkButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                CancelButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                YesButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                NoButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
            } else if (Common.IsZunda()) {
                LeftSidePanel.Background = Common.SystemColor;
                OkButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                CancelButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                YesButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                NoButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
            }
        }

        /// <summary>
        /// OKボタン押下時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkButton_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the modal dialog: OK and Yes give true, Cancel and No
            // give false.
            DialogResult = true;
        }

        /// <summary>
        /// Cancelボタン押下時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        /// <summary>
        /// Yesボタン押下時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void YesButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        /// <summary>
        /// Noボタン押下時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NoButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }
    }
}
