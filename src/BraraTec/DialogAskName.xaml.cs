/*
 * Edits a macro's name and note for an index row: the text boxes write straight into SelectedItem
 * as they change, and confirming checks the name against db before closing with DialogResult true.
 * The caller must set db, and may preset SelectedItem, before showing the dialog. After it closes,
 * bReplaceOriginal tells whether the user agreed to overwrite a row with the same name.
 */
using MultiLanguageByJson;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BraraTec
{
    /// <summary>
    /// Macro row editin dialog.
    /// </summary>
    public partial class DialogAskName : Window
    {
        /// <summary>
        /// Set only when a row with the same name is found; otherwise it keeps its earlier value,
        /// which is false by default.
        /// </summary>
        public bool bReplaceOriginal { get; set; }
        public tons.EzTable<clsMacroIndex> db { get; set; }
        public clsMacroIndex SelectedItem { get; set; } = new clsMacroIndex();
        public DialogAskName()
        {
            InitializeComponent();
            DataContext = Application.Current.MainWindow;
        }

        #region Dialog clode event
        private void btnDataReady_Click(object sender, RoutedEventArgs e)
        {
            if (CheckMacroName() == true)
            {
                // In WPF, setting DialogResult on a modal dialog closes it; when the check fails,
                // the dialog stays open so another name can be typed.
                this.DialogResult = true;
            }
        }
        #endregion

        /// <summary>
        /// 檢查是否已有同名的資料
        /// </summary>
        #region Check same name.
        private bool CheckMacroName()
        {
            var rows = db.Find("Name", SelectedItem.Name);
            if (rows != null && rows.Count() > 0)
            {
                bReplaceOriginal = MessageBox.Show(MultiLingualService.Get("SameNameReplaceOrNot"), MultiLingualService.Get("SameName"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
                if (bReplaceOriginal == false)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region User edit remark
        private void TxtMacroNote_TextChanged(object sender, TextChangedEventArgs e)
        {
            SelectedItem.Note = TxtMacroNote.Text;
        }
        #endregion

        #region User input macro name
        private void TxtMacroName_TextChanged(object sender, TextChangedEventArgs e)
        {
            SelectedItem.Name = TxtMacroName.Text;
        }
        #endregion

        #region Form loading with default strings.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxtMacroNote.Text = SelectedItem.Note;
            TxtMacroName.Text = SelectedItem.Name;
        }
        #endregion
    }
}
