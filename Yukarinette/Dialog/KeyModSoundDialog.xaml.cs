/*
 * Lets the user choose which keyboard, joystick and mouse buttons act as modifiers for one target
 * button, and writes the choice back into a ModButtonData. The constructor binds each controller
 * button's data to the toggle button of the same name and checks those already listed in
 * ModButtons. The Checked and Unchecked handlers keep _ToggleButtons in step with the toggle
 * states. Window_Closed copies that list, sorted by No, into ModButtons only when the dialog was
 * accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Media;
using Yukarinette.Data;
using Yukarinette.Controller;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Yukarinette.Dialog
{
    /// <summary>
    /// KeyModSoundDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class KeyModSoundDialog : Window
    {
        private ModButtonData _Data;
        private Brush _defaultColor;
        /// <summary>
        /// Data of the currently checked toggle buttons, in check order; ToggleButton_Checked adds
        /// to it, ToggleButton_Unchecked removes from it, and Window_Closed turns it into the
        /// result.
        /// </summary>
        private List<ButtonBaseData> _ToggleButtons = new List<ButtonBaseData>();

        public KeyModSoundDialog(ButtonBaseData target, ModButtonData data)
        {
            InitializeComponent();

            _Data = data;
            _defaultColor = this.Escape.Background;

            // 現在のキーは選択不可にするので背景色を変更
            ToggleButton tbSelf = this.FindName(target.FindName) as ToggleButton;
            tbSelf.Background = Common.SystemColor;
            // Excluded from hit testing so clicks cannot make the target its own modifier.
            tbSelf.IsHitTestVisible = false;

            foreach (ButtonBaseData b in KeyboardController.Instance.Buttons)
            {
                string findName = b.FindName;

                ToggleButton tb = this.FindName(findName) as ToggleButton;
                // Controller buttons with no matching control in this dialog are skipped.
                if (null != tb)
                {
                    // DataContext must be set before CheckModButton, which casts it back, and
                    // before any check or uncheck, because both toggle handlers cast it too.
                    tb.DataContext = b;

                    CheckModButton(tb);
                }
            }

            foreach (ButtonBaseData b in JoystickController.Instance.Buttons)
            {
                string findName = b.FindName;

                ToggleButton tb = this.FindName(findName) as ToggleButton;
                if (null != tb)
                {
                    tb.DataContext = b;

                    CheckModButton(tb);
                }
            }

            foreach (ButtonBaseData b in MouseController.Instance.Buttons)
            {
                string findName = b.FindName;

                ToggleButton tb = this.FindName(findName) as ToggleButton;
                if (null != tb)
                {
                    tb.DataContext = b;

                    CheckModButton(tb);
                }
            }

            // キャラクターに応じてお色直し
            if (Common.IsGynoid())
            {
                // Character-specific style for OK and Cancel; if none of the three character
                // checks match, the XAML style stays.
                OKButton.Style = System.Windows.Application.Current.FindResource("AppButton_Gai") as Style;
                CancelButton.Style = System.Windows.Application.Current.FindResource("AppButton_Gai") as Style;
            }
            else if (Common.IsTsuina())
            {
                OKButton.Style = System.Windows.Application.Current.FindResource("AppButton_Tui") as Style;
                CancelButton.Style = System.Windows.Application.Current.FindResource("AppButton_Tui") as Style;
            }
            else if (Common.IsZunda())
            {
                OKButton.Style = System.Windows.Application.Current.FindResource("AppButton_Zun") as Style;
                CancelButton.Style = System.Windows.Application.Current.FindResource("AppButton_Zun") as Style;
            }
        }

        private void CheckModButton(ToggleButton tb)
        {
            ButtonBaseData key = (ButtonBaseData)tb.DataContext;

            foreach (ButtonBaseData b in this._Data.ModButtons)
            {
                // No break here: a repeated match only sets IsChecked to true again.
                if(b == key)
                    tb.IsChecked = true;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Cancel, or closing without a result, leaves DialogResult false or null, and
            // ModButtons stays as it was.
            if (true != this.DialogResult)
            {
                return;
            }

            if (0 == _ToggleButtons.Count)
            {
                // With nothing checked, the modifiers are cleared to an empty array rather than
                // null.
                _Data.ModButtons = new ButtonBaseData[] { };
                return;
            }

            _ToggleButtons.Sort(
                delegate(ButtonBaseData a, ButtonBaseData b) 
                {
                    // Ascending by No, so buttons checked as No 7 and then No 3 are stored as [3,
                    // 7], whatever the click order.
                    return a.No - b.No;
                }
            );

            this._Data.ModButtons = _ToggleButtons.ToArray();
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            if (null == tb)
                return;

            this._ToggleButtons.Add((ButtonBaseData)tb.DataContext);
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            if (null == tb)
                return;

            // Remove drops the first equal entry and does nothing if the data was never added.
            this._ToggleButtons.Remove((ButtonBaseData)tb.DataContext);

        }
    }
}
