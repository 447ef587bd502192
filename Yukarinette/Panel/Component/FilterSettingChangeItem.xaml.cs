/*
 * Edits the word list of a FilterUserData: each word gets one grid row of controls built in code,
 * bound to the word's IsRegex, Text and ChangeText, and tracked in _Words. SetFilterUserData must
 * run first, because adding, deleting, reordering and the bulk-word switch all work on _UserData.
 * Dragging a row's handle panel starts a drag; while it runs, hidden drop panels over every row
 * are shown, and dragging over one swaps the two rows both in the grid and in the word list.
 * Deleting removes the word, its controls and its row definition and shifts later rows up.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Yukarinette.Panel.Component
{
	/// <summary>
	/// FilterSettingChangeItem.xaml の相互作用ロジック
	/// </summary>
	public partial class FilterSettingChangeItem : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Holds the controls built for one word, the word itself, its row definition, and
		/// RowIndex, the grid row those controls sit in; RowIndex changes on swaps and deletes, so
		/// it, not the position in _Words, gives the word's place on screen.
		/// </summary>
		class WordPanelData
		{
			public StackPanel DragDropPanel { get; set; }
			public StackPanel DragDropDropPanel { get; set; }
			public TextBox WordTextBox { get; set; }
			public Image WordImage { get; set; }
			public Button WordDelButton { get; set; }
			public TextBox WordChangeTextBox { get; set; }
			public Yukarinette.Data.FilterUserWordData Word { get; set; }
			public RowDefinition Row { get; set; }
			public int RowIndex { get; set; }
		}

		private Yukarinette.Data.FilterUserData _UserData;
		private List<WordPanelData> _Words;

		/// <summary>
		/// Set only for the span of DoDragDrop, so the hover canvas stays visible while the pointer
		/// leaves its panel.
		/// </summary>
		private bool _IsDragDrop = false;
		/// <summary>
		/// Set by a left button press on a handle panel and cleared on release or once a drag
		/// starts; a mouse move while it is set begins the drag.
		/// </summary>
		private Point? _DragPoint = null;

		public FilterSettingChangeItem()
		{
			InitializeComponent();

			this._DragPoint = null;
			this._IsDragDrop = false;

			this._Words = new List<WordPanelData>();
			// Picks an AddButton style resource by the first Common check that holds; if none
			// holds, the style from the XAML stays.
			if ( Common.IsGynoid() )
			{
				this.AddButton.Style = ( Style )Application.Current.FindResource( "AppButton_Gai" );
			}
			else if ( Common.IsTsuina() )
			{
				this.AddButton.Style = ( Style )Application.Current.FindResource( "AppButton_Tui" );
			}
			else if ( Common.IsZunda() )
			{
				this.AddButton.Style = ( Style )Application.Current.FindResource( "AppButton_Zun" );
			}
		}

		public void SetFilterUserData( Yukarinette.Data.FilterUserData user )
		{
			// Takes the previous user's controls and row definitions out of the grid before
			// building rows for the new user, so rows do not pile up across calls.
			foreach ( var word in this._Words )
			{
				this.MainGrid.Children.Remove( word.DragDropPanel );
				this.MainGrid.Children.Remove( word.DragDropDropPanel );
				this.MainGrid.Children.Remove( word.WordTextBox );
				this.MainGrid.Children.Remove( word.WordImage );
				this.MainGrid.Children.Remove( word.WordDelButton );
				this.MainGrid.Children.Remove( word.WordChangeTextBox );
				this.MainGrid.RowDefinitions.Remove( word.Row );
			}
			this._Words.Clear();
			// The placeholder text is shown again here and hidden by Create as soon as one word
			// row exists.
			this.WordsInitText.Visibility = Visibility.Visible;
			this.BulkWordTextBox.Visibility = Visibility.Collapsed;

			this._UserData = user;

			foreach ( var word in this._UserData.Words )
			{
				this.Create( word );
			}
		}

		private void Create( Yukarinette.Data.FilterUserWordData word )
		{
			RowDefinition row = new RowDefinition() { Height = GridLength.Auto };
			this.MainGrid.RowDefinitions.Add( row );

			// Word rows start at grid row 1, so the row number minus one is the word's position in
			// the list; e.g. the third word goes in row 3.
			int rowNum = this._Words.Count + 1;

			StackPanel dragDropPanel = new StackPanel()
			{
				Background = System.Windows.Media.Brushes.Transparent,
				Orientation = Orientation.Horizontal,
				VerticalAlignment = System.Windows.VerticalAlignment.Center
			};
			dragDropPanel.MouseEnter += new System.Windows.Input.MouseEventHandler( this.DragDropPanel_MouseEnter );
			dragDropPanel.MouseLeave += new System.Windows.Input.MouseEventHandler( this.DragDropPanel_MouseLeave );
			dragDropPanel.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler( this.DragDropPanel_PreviewMouseLeftButtonDown );
			dragDropPanel.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler( this.DragDropPanel_PreviewMouseLeftButtonUp );
			dragDropPanel.MouseMove += new System.Windows.Input.MouseEventHandler( this.DragDropPanel_MouseMove );
			Common.SetGridPos( dragDropPanel, 0, rowNum );
			this.MainGrid.Children.Add( dragDropPanel );

			// The canvas is the panel's first child; the hover handlers show and hide it through
			// Children[0].
			DragAndDropCanvas canvas = new DragAndDropCanvas();
			canvas.Visibility = Visibility.Collapsed;
			dragDropPanel.Children.Add( canvas );

			System.Windows.Controls.Primitives.ToggleButton regex = new System.Windows.Controls.Primitives.ToggleButton();
			regex.SetBinding( System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding( "IsRegex" ) { Source = word } );
			dragDropPanel.Children.Add( regex );

			TextBox wordText = new TextBox();
			// PropertyChanged updates the word on every keystroke rather than when the box loses
			// focus.
			wordText.SetBinding( TextBox.TextProperty, new System.Windows.Data.Binding( "Text" ) { Source = word, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged } );
			Common.SetGridPos( wordText, 1, rowNum );
			this.MainGrid.Children.Add( wordText );

			Button wordDelBtn = new Button();
			Common.SetGridPos( wordDelBtn, 2, rowNum );
			this.MainGrid.Children.Add( wordDelBtn );


			// Spans columns 0 to 2 of the row and stays collapsed until a drag starts, so it
			// receives DragOver only while a row is being dragged.
			StackPanel dragDropDropPanel = new StackPanel();
			dragDropDropPanel.Visibility = Visibility.Collapsed;
			dragDropDropPanel.Background = System.Windows.Media.Brushes.Transparent;
			dragDropDropPanel.DragOver += new System.Windows.DragEventHandler( this.DragDropDropPanel_DragOver );
			Common.SetGridPos( dragDropDropPanel, 0, rowNum );
			Grid.SetColumnSpan( dragDropDropPanel, 3 );
			this.MainGrid.Children.Add( dragDropDropPanel );

			Image wordImage = new Image();
			Common.SetGridPos( wordImage, 3, rowNum );
			this.MainGrid.Children.Add( wordImage );

			TextBox wordChangeText = new TextBox();
			wordChangeText.SetBinding( TextBox.TextProperty, new System.Windows.Data.Binding( "ChangeText" ) { Source = word, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged } );
			Common.SetGridPos( wordChangeText, 4, rowNum );
			this.MainGrid.Children.Add( wordChangeText );

			WordPanelData data = new WordPanelData()
			{
				DragDropPanel = dragDropPanel,
				DragDropDropPanel = dragDropDropPanel,
				WordTextBox = wordText,
				WordImage = wordImage,
				WordDelButton = wordDelBtn,
				WordChangeTextBox = wordChangeText,
				Row = row,
				Word = word,
				RowIndex = rowNum,
			};
			this._Words.Add( data );

			this.WordsInitText.Visibility = Visibility.Hidden;

			// In bulk mode the per-word change box is collapsed and the shared BulkWordTextBox
			// takes its place.
			if ( this._UserData.BulkWordFlag )
			{
				wordChangeText.Visibility = Visibility.Collapsed;
				this.BulkWordTextBox.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Matches either the handle panel or the drop panel of a row; returns null when neither
		/// belongs to a tracked row.
		/// </summary>
		private WordPanelData GetPanelData( StackPanel dadPanel )
		{
			foreach ( WordPanelData data in this._Words )
			{
				if ( data.DragDropPanel == dadPanel
					|| data.DragDropDropPanel == dadPanel )
				{
					return data;
				}
			}
			return null;
		}

		/// <summary>
		/// Swaps the grid rows and RowIndex values of the two rows' controls, then moves the
		/// dragged word in the data list to the destination position, destRow minus one; e.g.
		/// dragging row 1 over row 3 moves that word to index 2.
		/// </summary>
		private void ChangeRowIndex( StackPanel source, StackPanel dest )
		{
			WordPanelData sourceData = GetPanelData( source );
			WordPanelData destData = GetPanelData( dest );

			int sourceRow = sourceData.RowIndex;
			int destRow = destData.RowIndex;

			Grid.SetRow( sourceData.DragDropPanel, destRow );
			Grid.SetRow( sourceData.WordTextBox, destRow );
			Grid.SetRow( sourceData.WordImage, destRow );
			Grid.SetRow( sourceData.WordDelButton, destRow );
			Grid.SetRow( sourceData.DragDropDropPanel, destRow );
			Grid.SetRow( sourceData.WordChangeTextBox, destRow );
			sourceData.RowIndex = destRow;

			Grid.SetRow( destData.DragDropPanel, sourceRow );
			Grid.SetRow( destData.WordTextBox, sourceRow );
			Grid.SetRow( destData.WordImage, sourceRow );
			Grid.SetRow( destData.WordDelButton, sourceRow );
			Grid.SetRow( destData.DragDropDropPanel, sourceRow );
			Grid.SetRow( destData.WordChangeTextBox, sourceRow );
			destData.RowIndex = sourceRow;

			this._UserData.MoveFilterUserWordData( sourceData.Word, destRow - 1 );
		}

		private void DragDropPanel_MouseEnter( object sender, System.Windows.Input.MouseEventArgs e )
		{
			foreach ( var data in this._Words )
			{
				if ( sender == data.DragDropPanel )
				{
					data.DragDropPanel.Children[ 0 ].Visibility = Visibility.Visible;
					return;
				}
			}
		}

		private void DragDropPanel_MouseLeave( object sender, System.Windows.Input.MouseEventArgs e )
		{
			if ( this._IsDragDrop ) { return; }
			foreach ( var data in this._Words )
			{
				if ( sender == data.DragDropPanel )
				{
					data.DragDropPanel.Children[ 0 ].Visibility = Visibility.Collapsed;
					return;
				}
			}
		}

		private void DragDropDropPanel_DragOver( object sender, System.Windows.DragEventArgs e )
		{
			// Swaps run on each DragOver, so rows reorder live as the pointer passes over them;
			// data that is not a StackPanel is refused with no effect.
			e.Handled = true;
			StackPanel dadPanel = e.Data.GetData( typeof( StackPanel ) ) as StackPanel;
			if ( dadPanel == null )
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			StackPanel dropPanel = ( StackPanel )sender;

			if ( dadPanel == dropPanel ) { return; }

			this.ChangeRowIndex( dadPanel, dropPanel );
		}

		private void DragDropPanel_MouseMove( object sender, System.Windows.Input.MouseEventArgs e )
		{
			// No recorded press means the button is up or a drag has already started.
			if ( this._DragPoint == null ) { return; }

			StackPanel dadPanel = ( StackPanel )sender;

			// Cleared so that further moves during or after this drag do not start another one.
			this._DragPoint = null;
			this._IsDragDrop = true;

			foreach ( var data in this._Words )
			{
				data.DragDropDropPanel.Visibility = Visibility.Visible;
			}

			// DoDragDrop returns only when the drag ends, so the drop panels shown above are
			// collapsed again right after it.
			DragDrop.DoDragDrop( dadPanel, dadPanel, System.Windows.DragDropEffects.Move );

			foreach ( var data in this._Words )
			{
				data.DragDropDropPanel.Visibility = Visibility.Collapsed;
			}

			this._IsDragDrop = false;
			e.Handled = true;
		}

		private void DragDropPanel_PreviewMouseLeftButtonUp( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			this._DragPoint = null;
		}

		private void DragDropPanel_PreviewMouseLeftButtonDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			this._DragPoint = e.GetPosition( ( StackPanel )sender );
		}

		private void AddButton_Click( object sender, System.Windows.RoutedEventArgs e )
		{
			// The data object creates the new word, and its row is then built from it.
			Yukarinette.Data.FilterUserWordData word = this._UserData.CreateFilterWord();
			Create( word );
		}

		private void BlukWordFlagComboBox_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
		{
			// With no word rows the shared bulk box stays hidden whatever the flag is.
			if ( this._Words.Count == 0 )
			{
				this.BulkWordTextBox.Visibility = Visibility.Collapsed;
				return;
			}

			// Reads the flag from _UserData, not from the combo box, and toggles the per-word
			// change boxes against the shared bulk box.
			if ( this._UserData.BulkWordFlag )
			{
				foreach ( var data in this._Words )
				{
					data.WordChangeTextBox.Visibility = Visibility.Collapsed;
				}
				this.BulkWordTextBox.Visibility = Visibility.Visible;
			}
			else
			{
				foreach ( var data in this._Words )
				{
					data.WordChangeTextBox.Visibility = Visibility.Visible;
				}
				this.BulkWordTextBox.Visibility = Visibility.Collapsed;
			}
		}

		private void DeleteFilterBtn_Click( object sender, System.Windows.RoutedEventArgs e )
		{
			// Only on confirmation does it look up the row whose delete button raised the click;
			// if none matches, Remove gets null and does nothing.
			if ( YukarinetteMessageDialog.Instance.Show( "DeleteFilterSetWordFlag", YukarinetteMessageDialogButtonType.YESNO, "フィルタールール削除確認", "選択したフィルタールールを削除してもよろしいですか。" ) )
			{
				WordPanelData select = null;
				foreach ( var data in this._Words )
				{
					if ( data.WordDelButton.Equals( sender ) )
					{
						select = data;
						break;
					}
				}
				this.Remove( select );
			}
		}

		private void Remove( WordPanelData data )
		{
			if ( data == null ) { return; }

			this._UserData.DeleteFilterWord( data.Word );

			// The text box's grid row equals RowIndex, since swaps and shifts update both
			// together.
			int index = Grid.GetRow( data.WordTextBox );
			// 削除した行より下の行を1つ上へ詰める（並べ替え後も行番号で判断する）
			foreach ( WordPanelData moreData in this._Words )
			{
				// Rows at or above the deleted one keep their place; e.g. deleting row 2 moves
				// rows 3 and 4 to 2 and 3, matching the row definitions that remain once the
				// deleted one is removed.
				if ( moreData.RowIndex <= index ) { continue; }
				int i = --moreData.RowIndex;
				Grid.SetRow( moreData.DragDropPanel, i );
				Grid.SetRow( moreData.DragDropDropPanel, i );
				Grid.SetRow( moreData.WordTextBox, i );
				Grid.SetRow( moreData.WordImage, i );
				Grid.SetRow( moreData.WordDelButton, i );
				Grid.SetRow( moreData.WordChangeTextBox, i );
			}

			this.MainGrid.Children.Remove( data.DragDropPanel );
			this.MainGrid.Children.Remove( data.DragDropDropPanel );
			this.MainGrid.Children.Remove( data.WordTextBox );
			this.MainGrid.Children.Remove( data.WordImage );
			this.MainGrid.Children.Remove( data.WordDelButton );
			this.MainGrid.Children.Remove( data.WordChangeTextBox );
			this.MainGrid.RowDefinitions.Remove( data.Row );
			this._Words.Remove( data );

			// Once the last word is gone, the placeholder returns and the bulk box is hidden, as
			// in SetFilterUserData.
			if ( this._Words.Count == 0 )
			{
				this.WordsInitText.Visibility = Visibility.Visible;
				this.BulkWordTextBox.Visibility = Visibility.Collapsed;
			}
		}
	}
}
