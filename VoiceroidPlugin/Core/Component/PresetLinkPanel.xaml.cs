/*
 * Lets the user pick a preset for a Voiceroid2Data object from a combo box, and forwards the same
 * data to a child PresetWordLinkPanel. SetData stores the data, the preset source and whether
 * warnings are shown, then fills the combo box. The list is rebuilt each time the drop-down opens
 * and on ReCreate. It starts with an empty-valued "<未指定>" item, followed by the default and user
 * preset names. A failure reading either source leads to a warning dialog only when warnings are
 * enabled.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Yukarinette;

namespace VoiceroidPlugin.Core.Component
{
    public partial class PresetLinkPanel : StackPanel
    {
        private Voiceroid2Data _Data;
        private BaseVoicePreset _Preset;
        /// <summary>
        /// One list instance is reused as the ItemsSource; CreatePresetList clears and refills it.
        /// </summary>
        private List<PresetComboBoxItem> _UsuallyPreset = new List<PresetComboBoxItem>();
        private bool _IsShowErrorMessage;

        #region Constructors
        public PresetLinkPanel()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods

        public void SetData(Voiceroid2Data data, BaseVoicePreset preset, bool isShowErrorMessage = false)
        {
            _Data = data;
            _Preset = preset;
            _IsShowErrorMessage = isShowErrorMessage;

            this.CreatePresetComboBox();
            this.PresetWordLinkPanel.SetData(_Data, _Preset, _IsShowErrorMessage);
        }

        #endregion


        public void CreatePresetComboBox()
        {
            // Setting ItemsSource to null first matters because the same list instance is assigned
            // again. DataContext is restored last, after the items exist.
            PresetComboBox.DataContext = null;
            PresetComboBox.ItemsSource = null;
            PresetComboBox.ItemsSource = CreatePresetList();

            // If the saved DefaultPresetName matches no listed value, it is appended as its own
            // item and SelectPresetNoneImage is made visible.
            var vData = _UsuallyPreset.Find(x => x.Value == _Data.DefaultPresetName);
            if (null == vData)
            {
                _UsuallyPreset.Add(new PresetComboBoxItem(_Data.DefaultPresetName));
                SelectPresetNoneImage.Visibility = Visibility.Visible;
            }

            PresetComboBox.DataContext = _Data;
        }

        private void PresetComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            CreatePresetComboBox();
        }

        private void PresetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a selection made while the drop-down is open hides the image; a selection that
            // changes while it is closed leaves the image as it is.
            if (PresetComboBox.IsDropDownOpen)
                SelectPresetNoneImage.Visibility = Visibility.Collapsed;
        }

        private List<PresetComboBoxItem> CreatePresetList()
        {
            _UsuallyPreset.Clear();
            // The first item shows "<未指定>" but carries an empty Value.
            _UsuallyPreset.Add(new PresetComboBoxItem("<未指定>", ""));

            try
            {
                foreach (var x in _Preset.DefaultPresetStringList())
                    _UsuallyPreset.Add(new PresetComboBoxItem(x));
            }
            catch (YukarinetteException e)
            {
                if (_IsShowErrorMessage)
                {
                    YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.WARNING,
                                                "プリセット認識エラー", e.Message);
                }
            }

            // Runs even if the default list failed, so user presets can still appear.
            try
            {
                foreach (var x in _Preset.UserPresetStringList())
                    _UsuallyPreset.Add(new PresetComboBoxItem(x));
            }
            catch (YukarinetteException e)
            {
                if (_IsShowErrorMessage)
                {
                    YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.WARNING,
                                                "プリセット認識エラー", e.Message);
                }
            }

            // A count of 1 means only the placeholder was added and neither source yielded a name.
            // In that case six "dummy" items are appended.
            if (1 == _UsuallyPreset.Count)
            {
                if (_IsShowErrorMessage)
                {
                    YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.WARNING,
                                            "プリセット認識エラー",
                                            "プリセットが1つも認識できませんでした。\nVOICEROID2実行ファイル、ユーザープリセットファイルの設定を見直してください。");
                }
                for (var i = 0; i < 6; i++)
                {
                    _UsuallyPreset.Add(new PresetComboBoxItem("dummy"));
                }
            }
            return _UsuallyPreset;
        }


        public void ReCreate()
        {
            CreatePresetComboBox();
            // Refreshes this combo box first, then the child panel.
            this.PresetWordLinkPanel.ReCreate();
        }
    }

    public class PresetComboBoxItem
    {
        public string Member { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Uses the same text as both display member and value.
        /// </summary>
        public PresetComboBoxItem(string member) : this(member, member) { }

        public PresetComboBoxItem(string member, string value) { Member = member; Value = value; }
    }
}
