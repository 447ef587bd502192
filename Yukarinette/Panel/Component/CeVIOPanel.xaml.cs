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

        CeVIOData _Data;
        List<string> _UsuallyList;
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
            this.CeVIOComponentGrid.Children.Clear();
            this.CeVIOComponentGrid.ColumnDefinitions.Clear();

            var t = new Talker(this._Data.Cast);
            var cl = t.Components;
            for(int i = 0; i < cl.Count; ++i)
            {
                var c = cl[i];

                var cd = new ColumnDefinition();
                cd.Width = new GridLength(35);
                this.CeVIOComponentGrid.ColumnDefinitions.Add(cd);

                var t1 = new TextBlock();
                t1.Text = c.Name;
                t1.HorizontalAlignment = HorizontalAlignment.Center;
                Grid.SetColumn(t1, i);
                Grid.SetRow(t1, 0);
                this.CeVIOComponentGrid.Children.Add(t1);

                var s1 = new Slider();
                s1.Orientation = Orientation.Vertical;
                s1.HorizontalAlignment = HorizontalAlignment.Center;
                s1.Minimum = 0;
                s1.Maximum = 100;
                s1.SmallChange = 1d;
                s1.LargeChange = 10d;
                s1.TickFrequency = 10d;
                s1.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.Both;
                var v = this._Data.GetCeVIOComponentData(c.Id, false);
                var v1 = new Binding("Value");
                v1.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                s1.SetBinding(Slider.ValueProperty, v1);
                s1.DataContext = v;

                Grid.SetColumn(s1, i);
                Grid.SetRow(s1, 1);
                this.CeVIOComponentGrid.Children.Add(s1);
            }
        }
        #endregion
    }
}
