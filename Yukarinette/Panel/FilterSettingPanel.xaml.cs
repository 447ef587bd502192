/*
 * Hosts the editor for an ordered list of filter sets, where each set is shown as one
 * FilterSettingItem row inside UserFilterSettingItemPanel. Loading receives the FilterData, binds
 * it and builds one row per FilterUserData, and PanelRefresh later rebuilds the rows from the same
 * object. Every add, reorder or delete changes both the FilterData list and the panel's Children,
 * so the row order always mirrors the data order and row indices double as data indices. Two
 * browse buttons fill path text boxes through folder and file dialogs.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using System.Windows;

using Yukarinette.Panel.Component;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Controls;

namespace Yukarinette.Panel
{
	/// <summary>
	/// FilterSettingPanel.xaml の相互作用ロジック
	/// </summary>
	public partial class FilterSettingPanel : UserControl, IPanelInterface
	{
		/// <summary>
		/// Set by Loading and read by every other handler, so PanelRefresh and the row handlers
		/// need Loading to have run first.
		/// </summary>
		private Yukarinette.Data.FilterData _FilterData;

		// Constructor
		public FilterSettingPanel()
		{
			this.InitializeComponent();
		}

		#region 

		public void Loading(object sender)
		{
			YukarinetteLogger.Instance.Debug("start.");

			// The caller passes the data object through the sender argument, so anything other
			// than a FilterData makes this cast throw.
			Yukarinette.Data.FilterData FilterData = (Yukarinette.Data.FilterData)sender;
			this.DataContext = this._FilterData = FilterData;

			// Clearing first lets Loading run again without duplicating rows.
			this.UserFilterSettingItemPanel.Children.Clear();
			foreach (Yukarinette.Data.FilterUserData user in FilterData.FilterValueData)
			{
				this.CreateFilterSettingItem(user);
			}

			// At most one of the three edition checks applies; if none is true the buttons keep
			// the style they were given in XAML.
			if (Common.IsGynoid())
			{
				this.InportBtn.Style = (Style)App.Current.FindResource("AppButton_Gai");
				this.ExportBtn.Style = (Style)App.Current.FindResource("AppButton_Gai");
				this.FilterDeleteBtn.Style = (Style)App.Current.FindResource("AppButton_Gai");
				this.AddFilterSettingButton.Style = (Style)App.Current.FindResource("AppButton_Gai");
				this.CurDirButton.Style = (Style)App.Current.FindResource("AppButton_Gai");
				this.PPButton.Style = (Style)App.Current.FindResource("AppButton_Gai");
			}
			else if (Common.IsTsuina())
			{
				this.InportBtn.Style = (Style)App.Current.FindResource("AppButton_Tui");
				this.ExportBtn.Style = (Style)App.Current.FindResource("AppButton_Tui");
				this.FilterDeleteBtn.Style = (Style)App.Current.FindResource("AppButton_Tui");
				this.AddFilterSettingButton.Style = (Style)App.Current.FindResource("AppButton_Tui");
				this.CurDirButton.Style = (Style)App.Current.FindResource("AppButton_Tui");
				this.PPButton.Style = (Style)App.Current.FindResource("AppButton_Tui");
			}
			else if (Common.IsZunda())
			{
				this.InportBtn.Style = (Style)App.Current.FindResource("AppButton_Zun");
				this.ExportBtn.Style = (Style)App.Current.FindResource("AppButton_Zun");
				this.FilterDeleteBtn.Style = (Style)App.Current.FindResource("AppButton_Zun");
				this.AddFilterSettingButton.Style = (Style)App.Current.FindResource("AppButton_Zun");
				this.CurDirButton.Style = (Style)App.Current.FindResource("AppButton_Zun");
				this.PPButton.Style = (Style)App.Current.FindResource("AppButton_Zun");
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		public void Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			YukarinetteLogger.Instance.Debug("start.");
			YukarinetteLogger.Instance.Debug("end.");
		}

		#endregion

		#region IPanelInterface メンバ

		public void PanelRefresh()
		{
			// Discards all rows and rebuilds them from the current FilterValueData order, dropping
			// any row-only state.
			this.UserFilterSettingItemPanel.Children.Clear();
			foreach (Yukarinette.Data.FilterUserData user in this._FilterData.FilterValueData)
			{
				this.CreateFilterSettingItem(user);
			}
		}

		#endregion

		#region FilterUser process

		// Create 
		private FilterSettingItem CreateFilterSettingItem(Yukarinette.Data.FilterUserData user)
		{
			// set control
			FilterSettingItem settingItem = new FilterSettingItem();
			// The row binds to its FilterUserData, which the handlers read back from the row's
			// DataContext to know which data entry to change.
			settingItem.DataContext = user;
			settingItem.DeleteBtn.Click += DeleteFilterSettingBtn_Click;
			settingItem.FilterUserTopMostButton.Click += FilterUserTopMost_Click;
			settingItem.FilterUserUpButton.Click += FilterUserUp_Click;
			settingItem.FilterUserDownButton.Click += FilterUserDown_Click;
			settingItem.FilterUserDownMostButton.Click += FilterUserDownMost_Click;
			// Each row is also a drop target, so dragging one row over another reorders them live
			// during the drag.
			settingItem.DragOver += FilterSettingItem_DragOver;

			// add
			this.UserFilterSettingItemPanel.Children.Add(settingItem);

			return settingItem;
		}

		// Drag over
		private void FilterSettingItem_DragOver(object sender, DragEventArgs e)
		{
			e.Handled = true;
			// Only drags that carry a FilterSettingItem are accepted; anything else shows the
			// no-drop cursor.
			FilterSettingItem sourceControl = e.Data.GetData(typeof(FilterSettingItem)) as FilterSettingItem;
			if (sourceControl == null)
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			FilterSettingItem targetControl = (FilterSettingItem)sender;
			if (sourceControl == targetControl)
			{
				return;
			}

			// Example with rows [A,B,C]: dragging A over C gives idx 2, removing A leaves [B,C],
			// inserting at 2 gives [B,C,A]; dragging C over A gives idx 0 and [C,A,B].
			int idx = this.UserFilterSettingItemPanel.Children.IndexOf(targetControl);

			this.UserFilterSettingItemPanel.Children.Remove(sourceControl);
			this.UserFilterSettingItemPanel.Children.Insert(idx, sourceControl);

			// The same target index is passed to the data so its list is reordered to match the
			// panel.
			this._FilterData.MoveFilterUserData((Yukarinette.Data.FilterUserData)sourceControl.DataContext, idx);
		}

		private void AddFilterSettingButton_Click(object sender, RoutedEventArgs e)
		{
			// The data object creates and stores the new entry, and its row is appended at the end
			// of the panel.
			Yukarinette.Data.FilterUserData newUserData = this._FilterData.CreateFilterUserData();

			this.CreateFilterSettingItem(newUserData);
		}

		private void FilterUserTopMost_Click(object sender, RoutedEventArgs e)
		{
			// The handler expects the clicked button's DataContext to be the row itself, not the
			// bound FilterUserData.
			FilterSettingItem control = (FilterSettingItem)((Button)sender).DataContext;
			int idx = this.UserFilterSettingItemPanel.Children.IndexOf(control);
			// A row already at the top is left alone, so neither the data nor the panel changes.
			if (idx == 0)
			{
				return;
			}

			Yukarinette.Data.FilterUserData userData = (Yukarinette.Data.FilterUserData)control.DataContext;
			this._FilterData.MoveTopMostFilterUserData(userData);

			this.UserFilterSettingItemPanel.Children.Remove(control);
			this.UserFilterSettingItemPanel.Children.Insert(0, control);
		}

		private void FilterUserUp_Click(object sender, RoutedEventArgs e)
		{
			FilterSettingItem control = (FilterSettingItem)((Button)sender).DataContext;
			int idx = this.UserFilterSettingItemPanel.Children.IndexOf(control);
			if (idx == 0)
			{
				return;
			}

			Yukarinette.Data.FilterUserData userData = (Yukarinette.Data.FilterUserData)control.DataContext;
			this._FilterData.MoveUpFilterUserData(userData);

			this.UserFilterSettingItemPanel.Children.Remove(control);
			// The row is removed before inserting, so idx - 1 lands it one place higher: index 2
			// in [A,B,C] yields [A,C,B].
			this.UserFilterSettingItemPanel.Children.Insert(idx - 1, control);
		}

		private void FilterUserDown_Click(object sender, RoutedEventArgs e)
		{
			FilterSettingItem control = (FilterSettingItem)((Button)sender).DataContext;
			int idx = this.UserFilterSettingItemPanel.Children.IndexOf(control);
			// The last row cannot move down, matching the top check in the upward handlers.
			if (idx == this.UserFilterSettingItemPanel.Children.Count - 1)
			{
				return;
			}

			Yukarinette.Data.FilterUserData userData = (Yukarinette.Data.FilterUserData)control.DataContext;
			this._FilterData.MoveDownFilterUserData(userData);

			this.UserFilterSettingItemPanel.Children.Remove(control);
			// After removal the list is one shorter, so inserting at idx + 1 moves the row down
			// exactly one place: B at index 1 in [A,B,C] yields [A,C,B].
			this.UserFilterSettingItemPanel.Children.Insert(idx + 1, control);
		}

		private void FilterUserDownMost_Click(object sender, RoutedEventArgs e)
		{
			FilterSettingItem control = (FilterSettingItem)((Button)sender).DataContext;
			int idx = this.UserFilterSettingItemPanel.Children.IndexOf(control);
			if (idx == this.UserFilterSettingItemPanel.Children.Count - 1)
			{
				return;
			}

			Yukarinette.Data.FilterUserData userData = (Yukarinette.Data.FilterUserData)control.DataContext;
			this._FilterData.MoveDownMostFilterUserData(userData);

			this.UserFilterSettingItemPanel.Children.Remove(control);
			// Add places the row last, matching the move to the bottom of the data list.
			this.UserFilterSettingItemPanel.Children.Add(control);
		}


		private void DeleteFilterSettingBtn_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is deleted unless the user confirms the Yes/No dialog.
			if (!YukarinetteMessageDialog.Instance.Show("DeleteFilterSetFlag", YukarinetteMessageDialogButtonType.YESNO, "フィルターセット削除確認", "選択したフィルターセットを削除してもよろしいですか。"))
			{
				return;
			}

			FilterSettingItem control = (FilterSettingItem)((Button)sender).DataContext;
			Yukarinette.Data.FilterUserData userData = (Yukarinette.Data.FilterUserData)control.DataContext;

			// The entry is removed from the data before its row leaves the panel, keeping both
			// lists in step.
			this._FilterData.DeleteFilterUserData(userData);
			this.UserFilterSettingItemPanel.Children.Remove(control);
		}

		#endregion

		#region other

		private void CurDirButton_Click(object sender, RoutedEventArgs e)
		{
			string initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// An empty box keeps the Documents folder as the dialog's start folder.
			if (0 < this.CurDirTextBox.Text.Length)
			{
				try
				{
					// The box holds a folder, so this starts the picker in its parent, e.g.
					// C:\Tools\Filter opens at C:\Tools; a malformed path throws and the Documents
					// default stays.
					initialDir = System.IO.Path.GetDirectoryName(this.CurDirTextBox.Text);
				}
				catch (Exception) { }
			}
			CommonOpenFileDialog dialog = new CommonOpenFileDialog()
			{
				IsFolderPicker = true,
				DefaultDirectory = initialDir,
			};
			if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
			{
				// The text box is only updated when the user confirms a folder; cancelling leaves
				// the old value.
				this.CurDirTextBox.Text = dialog.FileName;
			}
		}

		private void PPButton_Click(object sender, RoutedEventArgs e)
		{
			string initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (0 < this.PPTextBox.Text.Length)
			{
				try
				{
					// The box holds an executable path, so the dialog opens in the folder that
					// contains it.
					initialDir = System.IO.Path.GetDirectoryName(this.PPTextBox.Text);
				}
				catch (Exception) { }
			}
			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
			{
				FileName = "",
				InitialDirectory = initialDir,
				Filter = "外部プログラム (*.*)|*.*",
				Title = "フィルター用実行ファイルを指定してください。",
			};
			// Showing the dialog with the main window as owner makes it modal to that window; only
			// an OK result replaces the path.
			bool result = (bool)dialog.ShowDialog(Application.Current.MainWindow);
			if (result == true)
			{
				this.PPTextBox.Text = dialog.FileName;
			}
		}

		#endregion
	}
}
