/*
 * Panel code for the per-character detailed credits settings. Loading receives a
 * DetailCreditsCharacterData or null, binds it and the shared ConfigManager settings to the group
 * boxes, and then decides which boxes are enabled. The radio buttons and the use check box re-run
 * that enable logic as the user changes them. The rest are input helpers: color dialogs and preset
 * buttons that write into text boxes, and mouse-wheel and Up/Down key handlers that step sliders
 * by SmallChange within their range.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Drawing.Color;
using Yukarinette.Data;
using Yukarinette.VWindow;

namespace Yukarinette.Panel
{
    /// <summary>
    /// CreditsDetailPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class CreditsDetailPanel : UserControl, IPanelInterface
    {
        // 親インスタンス
        private VMainWindow _Owner;
        // 親のパネルクラス
        private CreditsPanel _Parent;

        // 設定
        private DetailCreditsCharacterData _DetailCredits;


        // コンストラクタ
        public CreditsDetailPanel(VMainWindow owner, CreditsPanel parent)
        {
            // Creates the named controls that SetDataContext and SetEnabled touch, so it must run
            // before either is called.
            InitializeComponent();

            _Owner = owner;
            _Parent = parent;

            // Stays null until Loading supplies data; SetEnabled then disables the per-character
            // boxes and gives them a blue border.
            _DetailCredits = null;
        }


        #region IPanelInterfaceの実装

        public string Title { get { return "個別詳細字幕設定"; } }
        public void Loading(object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // A null sender stays null; a non-null sender of any other type throws
            // InvalidCastException here, before anything is bound.
            _DetailCredits = sender != null ? (DetailCreditsCharacterData)sender : null;

            // データの紐づけ
            SetDataContext();
            // 有効、無効設定
            SetEnabled();

            YukarinetteLogger.Instance.Debug("end.");
        }

        // データの紐づけ設定
        private void SetDataContext()
        {
            // 共通部
            CreditsCommonGroupBox.DataContext = ConfigManager.Instance.Data.DetailCredits;
            // These boxes bind to the per-character data, which may be null. The common box and
            // CreditsGrid bind to the shared config instead, so their DataContext is set even
            // without character data.
            PluginCreditsTypeGroupBox.DataContext = _DetailCredits;
            CreditsTextGroupBox.DataContext = _DetailCredits;
            CreditsTextPrintGroupBox.DataContext = _DetailCredits;

            // 制作者名
            CreditsText.DataContext = _DetailCredits;
            CreditsGrid.DataContext = ConfigManager.Instance.Data.DetailCredits;
        }

        // 有効、無効設定
        private void SetEnabled()
        {

            // プラグイン制作者
            if (null != _DetailCredits)
            {
                // ClearValue drops the local BorderBrush, so the boxes fall back to their style or
                // default border and the blue brush from the null branch is undone.
                PluginCreditsTypeGroupBox.ClearValue(BorderBrushProperty);
                CreditsTextGroupBox.ClearValue(BorderBrushProperty);
                CreditsTextPrintGroupBox.ClearValue(BorderBrushProperty);
            }
            else
            {
                // Without data, the three per-character boxes get an RGB (0, 125, 204) border; a
                // new brush is made on every call.
                var brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 125, 204));
                PluginCreditsTypeGroupBox.BorderBrush = brush;
                CreditsTextGroupBox.BorderBrush = brush;
                CreditsTextPrintGroupBox.BorderBrush = brush;
            }
            // Everything is disabled first, so each call starts from the same state. A box enabled
            // by an earlier call while TextUse was true is switched off again once it turns false.
            PluginCreditsTypeGroupBox.IsEnabled = false;
            CreditsCommonGroupBox.IsEnabled = false;
            CreditsTextGroupBox.IsEnabled = false;
            CreditsTextPrintGroupBox.IsEnabled = false;

            // The common box is bound to shared config and is enabled whatever _DetailCredits
            // holds.
            CreditsCommonGroupBox.IsEnabled = true;
            if (null != _DetailCredits)
            {
                PluginCreditsTypeGroupBox.IsEnabled = true;

                // The two text boxes are enabled only when data exists and its TextUse is true;
                // with data but TextUse false, only the plugin-type box is enabled.
                if (_DetailCredits.TextUse)
                {
                    CreditsTextGroupBox.IsEnabled = true;

                    CreditsTextPrintGroupBox.IsEnabled = true;
                }
            }
        }

        // 終了時
        public void Closing(object sender, CancelEventArgs e)
        {
            // Closing saves nothing and leaves e untouched, so it never cancels the close; it only
            // logs.
            YukarinetteLogger.Instance.Debug("start.");

            YukarinetteLogger.Instance.Debug("end.");
        }

        #endregion


        // +++++++++++++++++++++++++++++
        // CreditsDetailPanel用イベント

        // ラジオボタンをクリックした際のイベント
        private void TypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Recomputes the enabled state from the current data after the user switches type.
            SetEnabled();
        }
        private void PluginCreditsUseCheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetEnabled();
        }

        #region 色関連

        // 色設定用ダイアログの設定
        private void CreateColorDialog(TextBox text, Button btn)
        {
            var dialog = new System.Windows.Forms.ColorDialog();

            // This is a hard cast: a Background of any other Brush type throws here, while a null
            // Background just leaves the dialog's start color alone.
            var select_color = (SolidColorBrush)btn.Background;
            if (null != select_color)
            {
                // Alpha is dropped; the three-argument FromArgb makes the start color fully
                // opaque.
                dialog.Color = Color.FromArgb(
                    select_color.Color.R,
                    select_color.Color.G,
                    select_color.Color.B);
            }

            if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
            {
                // The chosen color is written only as HTML text into the text box, and Cancel
                // leaves the text unchanged.
                text.Text = System.Drawing.ColorTranslator.ToHtml(dialog.Color);
            }
        }

        // 背景色の設定
        private void BackgroundColorBtn_Click(object sender, RoutedEventArgs e)
        {
            CreateColorDialog(BackgroundColor, BackgroundColorBtn);
        }
        // グリーンバックをおしたら
        private void GreenButton_Click(object sender, RoutedEventArgs e)
        {
            // The fixed color is written as text, the same way the dialog writes its result.
            BackgroundColor.Text = "#00FF00";
        }
        // ブルーバックをおしたら
        private void BlueButon_Click(object sender, RoutedEventArgs e)
        {
            BackgroundColor.Text = "#0000FF";
        }

        // 文字の色
        private void TextColorBtn_Click(object sender, RoutedEventArgs e)
        {
            CreateColorDialog(TextColor, TextColorBtn);
        }

        // ふちどりの色
        private void StrokeColorBtn_Click(object sender, RoutedEventArgs e)
        {
            CreateColorDialog(TextStrokeColor, TextStrokeColorBtn);
        }

        #endregion

        #region スライダー関連

        // マウスホイール操作
        private void Slider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var slider = (Slider)sender;
            // A positive Delta (wheel rolled away from the user) lowers the value and a negative
            // one raises it, the same direction as Up lowering and Down raising in
            // MoveSliderValue.
            if (0 < e.Delta)
            {
                MinusSliderValue(slider);
            }
            else
            {
                PlusSliderValue(slider);
            }
        }

        // キーボード操作
        private void MoveSliderValue(KeyEventArgs e, Slider slider)
        {
            // Only Up and Down act, and e.Handled is never set, so the key event keeps routing
            // after this.
            if (Key.Up == e.Key)
            {
                MinusSliderValue(slider);
            }
            else if (Key.Down == e.Key)
            {
                PlusSliderValue(slider);
            }
        }

        // スライダ値の操作
        private void PlusSliderValue(Slider slider)
        {
            var value = slider.Value;
            var max = slider.Maximum;
            var smallChange = slider.SmallChange;

            // Already at or above Maximum, so nothing changes.
            if (value >= max)
            {
                return;
            }

            // The last step is clamped: value 95, Maximum 100 and SmallChange 10 would give 105,
            // so the slider is set to exactly 100.
            if (value + smallChange >= max)
            {
                slider.Value = max;
                return;
            }

            slider.Value += smallChange;
        }

        private void MinusSliderValue(Slider slider)
        {
            var value = slider.Value;
            var min = slider.Minimum;
            var smallChange = slider.SmallChange;

            // Already at or below Minimum, so nothing changes.
            if (value <= min)
            {
                return;
            }

            // Mirror of PlusSliderValue: value 3, Minimum 0 and SmallChange 5 would give -2, so
            // the value stops at 0.
            if (value - smallChange <= min)
            {
                slider.Value = min;
                return;
            }

            slider.Value -= smallChange;
        }


        // -+-+-+-+-+

        // 文字の大きさ
        private void TextSize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each key handler passes its own slider, so the one helper serves all of them.
            MoveSliderValue(e, TextSizeSlider);

        }

        // ふちどり
        private void TextStroke_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveSliderValue(e, TextStrokeSlider);
        }

        // 左余白
        private void LeftMarginSize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveSliderValue(e, LeftMarginSlider);
        }

        // 上余白
        private void TopMarginSize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveSliderValue(e, TopMarginSlider);
        }

        // 右余白
        private void RightMarginSize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveSliderValue(e, RightMarginSlider);
        }

        // 下余白
        private void BottomMarginSize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveSliderValue(e, BottomMarginSlider);
        }

        // 動画の横幅
        private void WindowWidth_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveSliderValue(e, WindowWidthSlider);
        }
        // 動画の縦幅
        private void WindowHeight_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveSliderValue(e, WindowHeightSlider);
        }

        // ボタン
        private void W720PButton_Click(object sender, RoutedEventArgs e)
        {
            // The presets write the text boxes, not the sliders; 1280 by 720 keeps a 16:9 ratio.
            WindowWidth.Text = "1280";
            WindowHeight.Text = "720";
        }

        private void W1080PButton_Click(object sender, RoutedEventArgs e)
        {
            WindowWidth.Text = "1920";
            WindowHeight.Text = "1080";
        }

        private void WNicoButton_Click(object sender, RoutedEventArgs e)
        {
            // 800 by 450 is also 16:9, like the 720p and 1080p presets.
            WindowWidth.Text = "800";
            WindowHeight.Text = "450";
        }

        // 制作者表示タイミング
        private void CreditsTextiming_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveSliderValue(e, CreditsTextTimingSlider);
        }

        #endregion

        // 制作者名の表示設定マウスホバー時
        private void CreditsTextGroupBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows a 2-pixel border around CreditsTextBorder while the pointer is over the
            // credits text settings; MouseLeave sets it back to 0.
            CreditsTextBorder.BorderThickness = new Thickness(2);
        }

        // 制作者名の表示設定
        private void CreditsTextGroupBox_MouseLeave(object sender, MouseEventArgs e)
        {
            CreditsTextBorder.BorderThickness = new Thickness(0);
        }
        // 制作者名等の設定
        private void CharacterSettingGroupBox_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        // 制作者名等の設定
        private void CharacterSettingGroupBox_MouseLeave(object sender, MouseEventArgs e)
        {
        }
    }
}
