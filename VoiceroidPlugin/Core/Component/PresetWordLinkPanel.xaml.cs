/*
 * Builds an editable grid of preset-to-word links from a Voiceroid2Data, one row per link holding
 * a delete button, a warning image, a preset combo box and a word list panel, tracked together in
 * a GridData entry. SetData must run first, since it stores the data and the preset source and
 * then lays out the stored rows. Every combo box, the new-link one included, gets the same
 * _UsuallyPreset list, which CreatePresetList clears and refills, so each refill is followed by
 * adding the new-link placeholder again. Picking a preset in the new-link box appends a link and a
 * row, and deleting a row removes both and renumbers the rest.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Yukarinette;

namespace VoiceroidPlugin.Core.Component
{
	/// <summary>
	/// PresetWordLinkPanel.xaml の相互作用ロジック
	/// </summary>
	public partial class PresetWordLinkPanel :GroupBox
	{
		/// <summary>
		/// Gridで管理するための拡張。
		/// すでにUIで利用している変数を共有するとプログラム的にわかりづらくなってしまうので、
		/// 管理用のクラスを作る。
		/// </summary>
		class GridData
		{
			public Button DeleteButton { get; set; }
			public Image WarnImage { get; set; }
			public ComboBox PresetComboBox { get; set; }
			public ListStringCreatePanel LinkStringPanel { get; set; }
			/// <summary>
			/// Same object as the entry in _Data.PresetLinkList, so Remove can drop it from the
			/// data by reference.
			/// </summary>
			public Voiceroid2Data.PresetLinkData LinkData { get; set; }
		}

		private Voiceroid2Data _Data = null;
		private BaseVoicePreset _Preset = null;
		/// <summary>
		/// One entry per row in row order: the entry at index n owns the controls placed in grid
		/// row n.
		/// </summary>
		private List<GridData> _GridDataList = new List<GridData>();
		/// <summary>
		/// A single list handed out as ItemsSource to every combo box and rebuilt in place by
		/// CreatePresetList.
		/// </summary>
		private List<PresetComboBoxItem> _UsuallyPreset = new List<PresetComboBoxItem>();
		private bool _IsShowErrorMessage = false;

		public PresetWordLinkPanel() : base()
		{
			InitializeComponent();
		}

		public void SetData(Voiceroid2Data data, BaseVoicePreset preset, bool isShowErrorMessage = false)
		{
			_Data = data;
			_Preset = preset;
			_IsShowErrorMessage = isShowErrorMessage;

			// Rows are built before the new-link box gets its items, so the list returned below
			// also keeps the unrecognised names of those rows.
			this.Create();

			NewPresetLinkComboBox.ItemsSource = this.CreatePresetList();

			//新規登録用
			_UsuallyPreset.Add(new PresetComboBoxItem("新規連携作成"));
			NewPresetLinkComboBox.SelectedValue = "新規連携作成";

		}

		private List<PresetComboBoxItem> CreatePresetList()
		{
			// Clearing instead of replacing keeps every combo box pointed at this same list.
			_UsuallyPreset.Clear();

			//プリセット取得
			try
			{
				// Default and user presets are read in separate try blocks, so a failure on one
				// still lets the other fill the list.
				foreach(string item in _Preset.DefaultPresetStringList())
				{
					_UsuallyPreset.Add(new PresetComboBoxItem(item));
				}
			}
			catch(YukarinetteException ex)
			{
				if(_IsShowErrorMessage)
				{
					YukarinetteMessageDialog.Instance.Show(
						YukarinetteMessageDialogKindType.WARNING,
						"プリセット認識エラー",
						ex.Message);
				}
			}

			try
			{
				foreach(string item in _Preset.UserPresetStringList())
				{
					_UsuallyPreset.Add(new PresetComboBoxItem(item));
				}
			}
			catch(YukarinetteException ex)
			{
				if(_IsShowErrorMessage)
				{
					YukarinetteMessageDialog.Instance.Show(
						YukarinetteMessageDialogKindType.WARNING,
						"プリセット認識エラー",
						ex.Message);
				}
			}

			// Checked before the names of existing rows are added back, so this warning can show
			// even when rows exist.
			if(_UsuallyPreset.Count == 0 && _IsShowErrorMessage)
			{
				YukarinetteMessageDialog.Instance.Show(
					YukarinetteMessageDialogKindType.WARNING,
					"プリセット認識エラー",
					"プリセットが1つも認識できませんでした。\nVOICEROID2実行ファイル、ユーザープリセットファイルの設定を見直してください。");
			}

			//作成済みの行の未認識プリセットは残す。
			foreach(GridData item in _GridDataList)
			{
				// A row whose preset was not recognised keeps its name in the list so its combo
				// box can still show it; Find keeps several such rows from adding the name twice.
				if(_UsuallyPreset.Find(x => x.Value == item.LinkData.PresetName) == null)
				{
					_UsuallyPreset.Add(new PresetComboBoxItem(item.LinkData.PresetName));
				}
			}
			return _UsuallyPreset;
		}

		private void Create()
		{
			foreach(var item in _Data.PresetLinkList)
			{
				this.Create(item);
			}
		}

		private void Create(Voiceroid2Data.PresetLinkData data)
		{
			// The new row index equals the current row count: with two rows present, the new
			// controls go to row 2 and the new-link box moves to row 3.
			int line = _GridDataList.Count;

			Button deleteBtn = new Button();
			Grid.SetColumn(deleteBtn, 0);
			Grid.SetRow(deleteBtn, line);
			MainGrid.Children.Add(deleteBtn);

			Image warnImage = new Image();
			Grid.SetColumn(warnImage, 1);
			Grid.SetRow(warnImage, line);
			MainGrid.Children.Add(warnImage);

			ComboBox comboBox = new ComboBox()
			{
				ItemsSource = this.CreatePresetList(),
			};

			// An unknown name is added and the warning shown. A later row with the same unknown
			// name finds it already added, so the else branch shows its warning by finding an
			// earlier row with that name whose warning is visible.
			if(_UsuallyPreset.Find(x => x.Value == data.PresetName) == null)
			{
				_UsuallyPreset.Add(new PresetComboBoxItem(data.PresetName));
				warnImage.Visibility = Visibility.Visible;
			}
			else if(_GridDataList.Exists(x => x.LinkData.PresetName == data.PresetName && x.WarnImage.Visibility == Visibility.Visible))
			{
				//作成済みの行と同じ未認識プリセット
				warnImage.Visibility = Visibility.Visible;
			}

			comboBox.DropDownOpened += this.ComboBox_DropDownOpened;
			comboBox.SelectionChanged += this.ComboBox_SelectionChanged;

			// The PropertyChanged trigger writes each new pick into data.PresetName as soon as the
			// selection changes.
			var binding = new System.Windows.Data.Binding("PresetName")
			{
				Source = data,
				UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
			};
			comboBox.SetBinding(ComboBox.SelectedValueProperty, binding);

			Grid.SetColumn(comboBox, 2);
			Grid.SetRow(comboBox, line);
			MainGrid.Children.Add(comboBox);

			ListStringCreatePanel createPanel = new ListStringCreatePanel();
			createPanel.SetData(data.Words);
			Grid.SetColumn(createPanel, 3);
			Grid.SetRow(createPanel, line);
			MainGrid.Children.Add(createPanel);

			//ここで行を追加しておく。
			MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			//新規登録用の行を常に最終行に移動させる。
			Grid.SetRow(NewPresetLinkComboBox, line + 1);

			GridData newData = new GridData()
			{
				DeleteButton = deleteBtn,
				WarnImage = warnImage,
				PresetComboBox = comboBox,
				LinkStringPanel = createPanel,
				LinkData = data,
			};

			_GridDataList.Add(newData);
		}


		private void Remove(GridData target)
		{
			if(target == null)
			{
				return;
			}

			// Removes the link from the stored data too, so the deletion is kept in _Data.
			_Data.PresetLinkList.Remove(target.LinkData);
			_GridDataList.Remove(target);

			MainGrid.Children.Remove(target.DeleteButton);
			MainGrid.Children.Remove(target.WarnImage);
			MainGrid.Children.Remove(target.PresetComboBox);
			MainGrid.Children.Remove(target.LinkStringPanel);

			// Rows added by Create all have Auto height, so dropping the first definition shortens
			// the grid by one while the loop below moves the rest up. Example: deleting row 1 of
			// rows 0, 1, 2 moves the old row 2 to row 1 and the new-link box to row 2.
			MainGrid.RowDefinitions.RemoveAt(0);

			int line = 0;
			foreach(GridData item in _GridDataList)
			{
				if(line != Grid.GetRow(item.DeleteButton))
				{

					Grid.SetRow(item.DeleteButton, line);
					Grid.SetRow(item.WarnImage, line);
					Grid.SetRow(item.PresetComboBox, line);
					Grid.SetRow(item.LinkStringPanel, line);
				}
				line++;
			}

			//新規登録用の行を常に最終行に移動させる。
			Grid.SetRow(NewPresetLinkComboBox, line);

		}

		/// <summary>
		/// 自身の状態をクリアして、入れ直す。
		/// </summary>
		public void ReCreate()
		{
			foreach(GridData item in _GridDataList)
			{
				MainGrid.Children.Remove(item.DeleteButton);
				MainGrid.Children.Remove(item.WarnImage);
				MainGrid.Children.Remove(item.PresetComboBox);
				MainGrid.Children.Remove(item.LinkStringPanel);

				// One row definition is removed per row, undoing what Create added.
				MainGrid.RowDefinitions.RemoveAt(0);
			}

			_GridDataList.Clear();
			
			Grid.SetRow(NewPresetLinkComboBox, 0);

			this.Create();
		}

		private void DeleteBtn_Click(object sender, RoutedEventArgs e)
		{
			if(YukarinetteMessageDialog.Instance.Show(
				"DeletePresetLinkFlag", YukarinetteMessageDialogButtonType.CANCEL,
				"プリセット連動削除確認", "選択したプリセット連動を削除してもよろしいですか。") == true)
			{
				GridData removeData = null;
				// If no row's delete button matches the sender, removeData stays null and Remove
				// returns without changing anything.
				foreach(GridData item in _GridDataList)
				{
					if(item.DeleteButton.Equals(sender) == true)
					{
						removeData = item;
						break;
					}
				}
				this.Remove(removeData);
			}
		}


		private void NewPresetLinkComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(e.AddedItems.Count == 0)
			{
				return;
			}

			//ドロップで選択したかどうか。
			if(((PresetComboBoxItem)e.AddedItems[0]).Value == "新規連携作成")
			{
				//プリセット機能を追加するタイプのコンボボックスなので処理を抜ける。
				return;
			}
			else if(NewPresetLinkComboBox.IsDropDownOpen == true)
			{
				// Only a pick made while the drop-down is open is taken as a user choice; the
				// reset to the placeholder below ends in the early return above.
				Voiceroid2Data.PresetLinkData newData = new Voiceroid2Data.PresetLinkData();
				newData.PresetName = (string)this.NewPresetLinkComboBox.SelectedValue;
				_Data.PresetLinkList.Add(newData);
				// Create calls CreatePresetList, which empties the shared list, so the placeholder
				// is gone until it is added again next.
				this.Create(newData);

				//追加機能付きのコンボボックスには外部での追加要素がないため、強制的に追加しなおす。
				_UsuallyPreset.Add(new PresetComboBoxItem("新規連携作成"));

				//外部で追加されるためクリアしておく。
				NewPresetLinkComboBox.SelectedValue = "新規連携作成";
			}
		}

		/// <summary>
		/// 単純にプリセット変更したときの処理。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			foreach(var item in _GridDataList)
			{
				// Hides the warning of the row whose combo box raised the event, whatever value
				// was picked.
				if(item.PresetComboBox.Equals(sender))
				{
					item.WarnImage.Visibility = Visibility.Hidden;
					break;
				}
			}
			return;
		}

		private void ComboBox_DropDownOpened(object sender, EventArgs e)
		{
			// Refilled each time a row's list opens, so presets found since the last refresh
			// appear.
			this.CreatePresetList();

			//新規登録用の項目も入れ直す。
			_UsuallyPreset.Add(new PresetComboBoxItem("新規連携作成"));
		}
	}
}
