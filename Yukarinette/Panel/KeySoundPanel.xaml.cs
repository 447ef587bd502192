/*
 * Lets the user see and edit the sound assignment of each keyboard, joystick and mouse button. The
 * constructor matches each button data object from the three controller singletons to the XAML
 * button with the same name, stores the data in that button's DataContext, and colours registered
 * buttons. Clicking a button opens a KeySoundWindow for it and recolours the button afterwards.
 * Hovering shows a tooltip of its modifier buttons, and leaving hides it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Yukarinette.Controller;
using Yukarinette.Data;
using Yukarinette.Dialog;
using Yukarinette.VWindow;

namespace Yukarinette.Panel
{
    /// <summary>
    /// KeySoundPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class KeySoundPanel : UserControl, IPanelInterface
    {
        private VMainWindow Owner { get; set; }

        /// <summary>
        /// Escape's background as loaded from XAML, used as the colour for unregistered buttons.
        /// </summary>
        private Brush _defaultColor;

        public KeySoundPanel(VMainWindow owner)
        {
            this.InitializeComponent();
            this.Owner = owner;
            // This must come after InitializeComponent, because Escape is created there.
            this._defaultColor = Escape.Background;

            // Data whose FindName matches no Button in this panel is skipped. The click and hover
            // handlers later cast DataContext back to ButtonBaseData.
            foreach (ButtonBaseData data in KeyboardController.Instance.Buttons)
            {
                Button button = this.FindName(data.FindName) as Button;
                if(button != null)
                {
                    button.DataContext = data;
                    if(data.IsRegister())
                    {
                        button.Background = Common.SystemColor;
                    }
                }
            }
            foreach (ButtonBaseData data in JoystickController.Instance.Buttons)
            {
                Button button = this.FindName(data.FindName) as Button;
                if(button != null)
                {
                    button.DataContext = data;
                    if(data.IsRegister())
                    {
                        button.Background = Common.SystemColor;
                    }
                }
            }
            foreach (ButtonBaseData data in MouseController.Instance.Buttons)
            {
                Button button = this.FindName(data.FindName) as Button;
                if(button != null)
                {
                    button.DataContext = data;
                    if(data.IsRegister())
                    {
                        button.Background = Common.SystemColor;
                    }
                }
            }
        }

        /// <summary>
        /// This only logs, because the panel has no state to save.
        /// </summary>
        public void Closing(object sender, CancelEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            YukarinetteLogger.Instance.Debug("end.");
        }

        public void Loading(object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");

            YukarinetteLogger.Instance.Debug("end.");
        }

        #region イベント
        private void KeyButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if(button == null)
            {
                return;
            }

            KeySoundWindow window = new KeySoundWindow(button);
            // The button is recoloured only when the dialog returns true, so a cancelled dialog
            // leaves the colour as it was.
            if(window.ShowDialog().Value)
            {
                // The registration state is read again from the bound data after the dialog, so
                // the colour matches the data's current state.
                if(((ButtonBaseData)button.DataContext).IsRegister())
                {
                    button.Background = Common.SystemColor;
                }
                else
                {
                    button.Background = _defaultColor;
                }
            }
        }

        private void KeyButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            ButtonBaseData data = (ButtonBaseData)button.DataContext;

            // When there are no modifier buttons, no tooltip is built.
            if(data.ModButtons.Count == 0)
            {
                return;
            }
            // A new tooltip is built on every entry, so it lists the modifier buttons as they are
            // now.
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;

            foreach(ModButtonData mod in data.ModButtons)
            {
                TextBox text = new TextBox();
                text.BorderThickness = new Thickness(0);
                text.FontSize = 14;
                text.Padding = new Thickness(3);
                text.Margin = new Thickness(1);
                text.Text = mod.ToString();
                panel.Children.Add(text);
            }

            ToolTip tip = new ToolTip();
            tip.Content = panel;
            tip.Background = Common.SystemColor;
            button.ToolTip = tip;
            // The tooltip is opened at once instead of waiting for WPF's hover delay.
            tip.IsOpen = true;
        }

        private void KeyButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            Object tip = button.ToolTip;
            // The as-cast returns early when the button has no ToolTip object.
            ToolTip tips = tip as ToolTip;
            if(tips == null)
            {
                return;
            }
            tips.IsOpen = false;
        }
        #endregion
    }
}
