/*
 * Settings panel for the simple credits display. Both the settings area and the preview text grid
 * use the same shared config object as their data context, so they read and write one set of
 * values. The constructor picks a background image from the Common checks. Color buttons open a
 * Windows Forms color dialog and write the chosen color into a text box. Preset buttons also write
 * fixed values into text boxes. The wheel and arrow-key handlers step sliders by SmallChange,
 * clamped to the slider's range.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Yukarinette.Data;
using color = System.Windows.Media.Color;
using f = System.Windows.Forms;

namespace Yukarinette.Panel
{
  /// <summary>
  ///     CreditsSimplePanel.xaml の相互作用ロジック
  /// </summary>
  public partial class CreditsSimplePanel : UserControl, IPanelInterface
  {
    private VWindow.VMainWindow Owner { get; set; }

    public CreditsSimplePanel( VWindow.VMainWindow owner )
    {
      InitializeComponent();

      Owner = owner;

      // Both elements share one instance, so a value changed in the settings area is the same
      // value the preview grid reads.
      SettingPanel.DataContext = ConfigManager.Instance.Data.SimpleCredites;
      TextGrid.DataContext = ConfigManager.Instance.Data.SimpleCredites;

      if( Common.IsGynoid() )
      {
        var rad = new Random();
        // Next(3) returns 0, 1 or 2, so each of the three images is equally likely. If no check
        // matches, the XAML-defined source is kept.
        var index = rad.Next( 3 );
        if( 0 == index )
        {
          ImageBg.Source = new BitmapImage( new Uri( "pack://application:,,,/Resource/bg_flower.png" ) );
        }

        if( 1 == index )
        {
          ImageBg.Source = new BitmapImage( new Uri( "pack://application:,,,/Resource/bg_hime.png" ) );
        }

        if( 2 == index )
        {
          ImageBg.Source = new BitmapImage( new Uri( "pack://application:,,,/Resource/bg_mikoto.png" ) );
        }
      }
      else if( Common.IsTsuina() )
      {
        ImageBg.Source = new BitmapImage( new Uri( "pack://application:,,,/Resource/bg_tui.png" ) );
      }
      else if( Common.IsZunda() )
      {
        ImageBg.Source = new BitmapImage( new Uri( "pack://application:,,,/Resource/bg_zun.png" ) );
      }
    }

    public string Title
    {
      get { return ""; }
    }

    public void Loading( object sender )
    {
      YukarinetteLogger.Instance.Debug( "start." );

      YukarinetteLogger.Instance.Debug( "end." );
    }

    /// <summary>
    /// Only logs; e is left untouched, so this panel never cancels closing.
    /// </summary>
    public void Closing( object sender, CancelEventArgs e )
    {
      YukarinetteLogger.Instance.Debug( "start." );

      YukarinetteLogger.Instance.Debug( "end." );
    }

    /// <summary>
    /// Seeds the dialog with the button's current background, dropping alpha. On OK it writes the
    /// HTML form of the color into the text box; on Cancel the text is unchanged.
    /// </summary>
    private void CreateColorDialog( TextBox text, Button btn )
    {
      var dlg = new f.ColorDialog();

      var brush = (System.Windows.Media.SolidColorBrush)btn.Background;
      if( null != brush )
      {
        dlg.Color = System.Drawing.Color.FromArgb( brush.Color.R, brush.Color.G, brush.Color.B );
      }

      if( f.DialogResult.OK == dlg.ShowDialog() )
      {
        text.Text = System.Drawing.ColorTranslator.ToHtml( dlg.Color );
      }
    }

    private void BackgroundColorBtn_Click( object sender, RoutedEventArgs e )
    {
      CreateColorDialog( BackgroundColor, BackgroundColorBtn );
    }

    private void TextColorBtn_Click( object sender, RoutedEventArgs e )
    {
      CreateColorDialog( TextColor, TextColorBtn );
    }

    private void StrokeColorBtn_Click( object sender, RoutedEventArgs e )
    {
      CreateColorDialog( TextStrokeColor, TextStrokeColorBtn );
    }

    /// <summary>
    /// A positive Delta lowers the value and a negative one raises it, matching the Up/Down mapping
    /// in MoveSliderValue.
    /// </summary>
    private void Slider_MouseWheel( object sender, MouseWheelEventArgs e )
    {
      var slider = (Slider)sender;
      if( 0 < e.Delta )
      {
        MinusSliderValue( slider );
      }
      else
      {
        PlusSliderValue( slider );
      }
    }

    /// <summary>
    /// Clamps at Maximum. For example, with Value 9.5, Maximum 10 and SmallChange 1, 10.5 ≥ 10, so
    /// Value becomes exactly 10. At the maximum it returns without assigning.
    /// </summary>
    private void PlusSliderValue( Slider slider )
    {
      var value = slider.Value;
      var max = slider.Maximum;
      var small = slider.SmallChange;
      if( value >= max )
      {
        return;
      }

      if( value + small >= max )
      {
        slider.Value = max;
        return;
      }

      slider.Value += small;
    }

    /// <summary>
    /// Mirror of PlusSliderValue, clamping at Minimum instead.
    /// </summary>
    private void MinusSliderValue( Slider slider )
    {
      var value = slider.Value;
      var min = slider.Minimum;
      var small = slider.SmallChange;
      if( value <= min )
      {
        return;
      }

      if( value - small <= min )
      {
        slider.Value = min;
        return;
      }

      slider.Value -= small;
    }

    /// <summary>
    /// Keys other than Up and Down are ignored. e.Handled is never set, so the key still reaches
    /// the focused control.
    /// </summary>
    private void MoveSliderValue( KeyEventArgs e, Slider slider )
    {
      if( Key.Up == e.Key )
      {
        MinusSliderValue( slider );
      }
      else if( Key.Down == e.Key )
      {
        PlusSliderValue( slider );
      }
    }

    private void TextSize_PreviewKeyDown( object sender, KeyEventArgs e )
    {
      MoveSliderValue( e, TextSizeSlider );
    }

    private void TextStroke_PreviewKeyDown( object sender, KeyEventArgs e )
    {
      MoveSliderValue( e, TextStrokeSlider );
    }

    private void WindowWidth_PreviewKeyDown( object sender, KeyEventArgs e )
    {
      MoveSliderValue( e, WindowWidthSlider );
    }

    private void WindowHeight_PreviewKeyDown( object sender, KeyEventArgs e )
    {
      MoveSliderValue( e, WindowHeightSlider );
    }

    /// <summary>
    /// Presets set the text box rather than the config, so the value goes through the same path as
    /// typed input.
    /// </summary>
    private void GreenButton_Click( object sender, RoutedEventArgs e )
    {
      BackgroundColor.Text = "#00FF00";
    }

    private void BlueButon_Click( object sender, RoutedEventArgs e )
    {
      BackgroundColor.Text = "#0000FF";
    }

    /// <summary>
    /// Each size preset sets width and height together as one pair.
    /// </summary>
    private void W720PButton_Click( object sender, RoutedEventArgs e )
    {
      WindowWidth.Text = "1280";
      WindowHeight.Text = "720";
    }

    private void W1080PButton_Click( object sender, RoutedEventArgs e )
    {
      WindowWidth.Text = "1920";
      WindowHeight.Text = "1080";
    }

    private void WNicoButton_Click( object sender, RoutedEventArgs e )
    {
      WindowWidth.Text = "800";
      WindowHeight.Text = "450";
    }
  }
}
