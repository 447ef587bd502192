/*
 * Lists the CeVIO casts in a preset combo box and, for the cast stored in the data object, builds
 * one labelled vertical slider per voice component. SetData must run first: it stores the data
 * object, fills the combo box and builds the sliders. Opening the drop-down refreshes the cast
 * list, and changing the selection rebuilds the sliders from the data object's Cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using VoiceroidPlugin.Core;
using CeVIO.Talk.RemoteService;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// CeVIOPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class CeVIOPanel : StackPanel
    {
        #region フィールド

        /// <summary>
        /// Null until SetData runs. CreateComponentPanel reads it without a null check, so a
        /// selection change needs SetData to have run first.
        /// </summary>
        CeVIOData _Data;
        /// <summary>
        /// One list instance is reused: CreatePresetList clears it, refills it and returns it, so
        /// the combo box's ItemsSource is this same object.
        /// </summary>
        List<string> _UsuallyList;
        /// <summary>
        /// When true, a failure to read the casts shows a warning dialog; when false, the failure
        /// is ignored.
        /// </summary>
        bool _IsShowErrorMessage;

        #endregion

        #region Constractor
        public CeVIOPanel()
        {
            this.InitializeComponent();
            this._Data = null;
            this._UsuallyList = new List<string>();
            this._IsShowErrorMessage = false;
        }
        #endregion

        #region Other Event
        public void SetData(CeVIOData data, bool isShowErrorMessage = false)
        {
            // _Data is assigned before the combo box and sliders are built because
            // CreateComponentPanel reads it.
            this.DataContext = this._Data = data;
            this._IsShowErrorMessage = isShowErrorMessage;
            this.PresetComboBox.ItemsSource = CreatePresetList();
            this.CreateComponentPanel();
        }

        private void PresetComboBox_DropDownOpened(object sender, EventArgs e)
        {
            this.CreatePresetList();
        }

        private void PresetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CreateComponentPanel();
        }
        #endregion

        #region Independent Event
        private List<string> CreatePresetList()
        {
            this._UsuallyList.Clear();

            // If enumeration throws, the casts added before the failure stay in the list; a
            // failure before the first cast returns an empty list.
            try
            {
                foreach (var literal in CeVIO.Talk.RemoteService.TalkerAgent.AvailableCasts)
                {
                    this._UsuallyList.Add(literal);
                    continue;
                }
            }
            catch (Exception e)
            {
                if(this._IsShowErrorMessage)
                {
                    YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.WARNING, "キャスト認識エラー", e.Message);
                }
            }

            return this._UsuallyList;
        }

        private void CreateComponentPanel()
        {
            // Old labels, sliders and columns are removed first so that repeated calls do not
            // stack up columns.
            this.CeVIOComponentGrid.Children.Clear();
            this.CeVIOComponentGrid.ColumnDefinitions.Clear();

            var talker = new Talker(this._Data.Cast);
            var components = talker.Components;
            for(int i = 0; i < components.Count; ++i)
            {
                var component = components[i];

                var column = new ColumnDefinition();
                // Each component gets a fixed 35-unit column, so four components make the grid 140
                // units wide.
                column.Width = new GridLength(35);
                this.CeVIOComponentGrid.ColumnDefinitions.Add(column);

                var nameTextBlock = new TextBlock();
                nameTextBlock.Text = component.Name;
                nameTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                Grid.SetColumn(nameTextBlock, i);
                Grid.SetRow(nameTextBlock, 0);
                this.CeVIOComponentGrid.Children.Add(nameTextBlock);

                var slider = new Slider();
                slider.Orientation = Orientation.Vertical;
                slider.HorizontalAlignment = HorizontalAlignment.Center;
                slider.Minimum = 0;
                slider.Maximum = 100;
                slider.SmallChange = 1d;
                slider.LargeChange = 10d;
                // A 0 to 100 range with a tick every 10 gives 11 ticks on each side; SmallChange
                // sets the arrow-key step to 1 and LargeChange sets the page step to 10.
                slider.TickFrequency = 10d;
                slider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.Both;
                var componentData = this._Data.GetCeVIOComponentData(component.Id, false);
                var binding = new Binding("Value");
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                slider.SetBinding(Slider.ValueProperty, binding);
                // Each slider gets its own DataContext, the entry for this component Id, so the
                // plain "Value" path resolves against that entry and not against the panel's data
                // object.
                slider.DataContext = componentData;

                Grid.SetColumn(slider, i);
                Grid.SetRow(slider, 1);
                this.CeVIOComponentGrid.Children.Add(slider);
            }
        }
        #endregion
    }
}
