/*
 * Shows the records of dbIndex in a list and lets the user pick one to load or, in save mode, give
 * a name to save under. Its context menu renames, copies, pastes and deletes records in dbIndex
 * and dbMacros together, matching them by Name. The caller sets dbIndex, dbMacros and Mode before
 * the window loads, since Window_Loaded reads Mode and fills the list through SearchDb. Results go
 * back through SelectedItem, bReplaceOriginal and DialogResult. Copy and Paste share
 * TargetForExtra, which every SearchDb call clears, so a paste must follow its copy with no
 * refresh in between.
 */
using System;
using System.Linq;
using System.Windows;
using LiteDB;

namespace BraraTec
{
    public partial class DbBrowser : Window
    {

        /// <summary>
        /// The record picked by Copy for a later Paste, also set briefly by Rename and Delete;
        /// SearchDb sets it back to null, so each Paste, Rename or Delete ends by forgetting it.
        /// </summary>
        private clsMacroIndex TargetForExtra = null;

        /// <summary>
        /// Copied from the name dialog after a save-mode Save, for the caller to read once
        /// DialogResult is true.
        /// </summary>
        public bool bReplaceOriginal { get; set; }

        // db declaretion from mainwindow
        public tons.EzTable<clsMacroIndex> dbIndex { get; set; }
        /// <summary>
        /// Holds the page collections that pair with dbIndex records by Name; rename, paste and
        /// delete change both tables so each pair stays matched.
        /// </summary>
        public tons.EzTable<clsPagesCollection> dbMacros { get; set; }

        /// <summary>
        /// The dialog result. A double-click replaces the whole object with the clicked record,
        /// while the context Load copies only the Name into the existing object.
        /// </summary>
        public clsMacroIndex SelectedItem { get; set; } = new();

        public enum enumDialogMode
        {
            enm_None,
            enm_Load,
            enm_Save,
        }

        /// <summary>
        /// Read by Window_Loaded, the double-click handler and the Search/Save button, so it must
        /// be set before the window loads.
        /// </summary>
        public enumDialogMode Mode { get; set; }

        public DbBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Queries dbIndex and binds its LastEnums as the list source. Empty text lists all
        /// records, "*ro" lists names ending in "ro" and "Ma*" names starting with "Ma". Text with
        /// a star at neither end runs no query, so the list shows what the last query left. "*"
        /// alone matches every name, as EndsWith("") is true.
        /// </summary>
        public void SearchDb(string searchingText = "")
        {
            if (dbIndex == null) return;

            // Any refresh drops the Copy target and its tooltip.
            TargetForExtra = null;
            lvDb.ToolTip = null;

            // load database
            if (searchingText.Length == 0)
            {
                dbIndex.FindAll();
            }
            else
            {
                // The leading star is tested first, so "*ac*" looks for names ending in "ac*".
                if (searchingText.StartsWith("*"))    // Suffix
                {
                    dbIndex.Find(x => x.Name.EndsWith(searchingText.Substring(1)));
                }
                else if (searchingText.EndsWith("*"))    // Prefix
                {
                    dbIndex.Find(x => x.Name.StartsWith(searchingText.Substring(0, searchingText.Length - 1)));
                }
            }

            lvDb.ItemsSource = dbIndex.LastEnums;

            this.InvalidateVisual();
        }

        /// <summary>
        /// In save mode double-clicks do nothing. Otherwise the element under the pointer carries
        /// the row's record as its DataContext; a null DataContext means no record was hit.
        /// </summary>
        private void lvDb_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Mode == enumDialogMode.enm_Save) return;

            // Retrieve the clicked item
            System.Windows.Point hitPoint = e.GetPosition(sender as IInputElement);
            var clickedItem = (lvDb.InputHitTest(hitPoint) as System.Windows.FrameworkElement).DataContext;
            if (clickedItem == null) return;

            SelectedItem = (clsMacroIndex)clickedItem;

            // Setting DialogResult on a window shown with ShowDialog already closes it.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// In save mode this button reads Save: it opens the name dialog prefilled with the search
        /// text and, on OK, returns that name record stamped with the current time. In load mode it
        /// runs SearchDb with the text.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (Mode == DbBrowser.enumDialogMode.enm_Save)
            {
                DialogAskName dlg = new()
                {
                    db = this.dbIndex
                };
                dlg.SelectedItem.Name = TbxSearch.Text;

                if (dlg.ShowDialog() == true)
                {
                    this.bReplaceOriginal = dlg.bReplaceOriginal;
                    this.SelectedItem = dlg.SelectedItem;
                    this.SelectedItem.CreationDay = tons.ExtTools.GetDateTimeString(DateTime.Now, true);
                    this.DialogResult = true;
                }
            }
            else
            {
                SearchDb(this.TbxSearch.Text);
            }
        }

        /// <summary>
        /// Only Name is copied into SelectedItem; its other fields keep the values they had.
        /// </summary>
        private void OnContextMenuLoad(object sender, RoutedEventArgs e)
        {
            if (this.lvDb.SelectedItem == null) return;

            SelectedItem.Name = ((clsMacroIndex)this.lvDb.SelectedItem).Name;
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Renames the selected record in both tables once the name dialog confirms, by finding
        /// each record under the old name and updating it in place, so its Id is kept.
        /// </summary>
        private void OnContextMenuRename(object sender, RoutedEventArgs e)
        {
            if (this.lvDb.SelectedItem == null) return;

            TargetForExtra = (clsMacroIndex)this.lvDb.SelectedItem;

            DialogAskName dlg = new()
            {
                db = this.dbIndex
            };
            dlg.SelectedItem.Name = TargetForExtra.Name;
            dlg.SelectedItem.Note = TargetForExtra.Note;

            if (dlg.ShowDialog() == true)
            {
                // With replace chosen for another record's name, that record is removed from both
                // tables first. Names differing only in case are the same record.
                if (dlg.bReplaceOriginal && !string.Equals(dlg.SelectedItem.Name, TargetForExtra.Name, StringComparison.OrdinalIgnoreCase))
                {
                    dbIndex.Delete("Name", dlg.SelectedItem.Name);
                    dbMacros.Delete("Name", dlg.SelectedItem.Name);
                }

                // index maker
                var resultA = dbIndex.Find("Name", TargetForExtra.Name).First();
                // The Note changes only in the index record; the macros record gets just the new
                // name.
                resultA.Name = dlg.SelectedItem.Name;
                resultA.Note = dlg.SelectedItem.Note;

                dbIndex.Update(resultA);

                // macros data maker
                var resultB = dbMacros.Find("Name", TargetForExtra.Name).First();
                resultB.Name = dlg.SelectedItem.Name;

                dbMacros.Update(resultB);
            }
            // The list is refreshed even when the dialog was cancelled.
            SearchDb("");
        }

        /// <summary>
        /// Marks the selected record as the source for the next Paste; the tooltip tells the user
        /// which record that is.
        /// </summary>
        private void OnContextMenuCopy(object sender, RoutedEventArgs e)
        {
            if (this.lvDb.SelectedItem == null) return;

            TargetForExtra = (clsMacroIndex)this.lvDb.SelectedItem;
            lvDb.ToolTip = "[ " + TargetForExtra.Name + " ] has been selected for Copy/Paste";
        }

        /// <summary>
        /// Inserts copies of the source pair under the name from the dialog; with replace chosen,
        /// records already under that name are first deleted from both tables.
        /// </summary>
        private void OnContextMenuPaste(object sender, RoutedEventArgs e)
        {
            if (TargetForExtra == null) return;

            DialogAskName dlg = new()
            {
                db = this.dbIndex
            };
            dlg.SelectedItem.Name = TargetForExtra.Name;
            dlg.SelectedItem.Note = TargetForExtra.Note;

            if (dlg.ShowDialog() == true)
            {
                // The source records are read first, as the replace below may remove them when
                // the new name is their own.
                var resultA = dbIndex.Find("Name", TargetForExtra.Name).First();
                var resultB = dbMacros.Find("Name", TargetForExtra.Name).First();

                if (dlg.bReplaceOriginal)
                {
                    dbIndex.Delete("Name", dlg.SelectedItem.Name);
                    dbMacros.Delete("Name", dlg.SelectedItem.Name);
                }

                // index maker
                resultA.Name = dlg.SelectedItem.Name;
                resultA.Note = dlg.SelectedItem.Note;
                // Zeroing Id lets Insert store the copy as a new record instead of reusing the
                // source's Id.
                resultA.Id = 0;

                dbIndex.Insert(resultA);

                // macros data maker
                resultB.Name = dlg.SelectedItem.Name;
                resultB.Id = 0;

                dbMacros.Insert(resultB);
            }
            SearchDb("");
        }

        /// <summary>
        /// After a Yes answer, deletes by the selected Name from both tables; the list is refreshed
        /// whatever the answer.
        /// </summary>
        private void OnContextMenuDelete(object sender, RoutedEventArgs e)
        {
            if (this.lvDb.SelectedItem == null) return;

            TargetForExtra = (clsMacroIndex)this.lvDb.SelectedItem;

            if (MessageBox.Show("Do you realy wanna delete this record ?", "Delete Record", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // index maker
                dbIndex.Delete("Name", TargetForExtra.Name);

                // macros data maker                
                dbMacros.Delete("Name", TargetForExtra.Name);
            }

            // refresh all
            SearchDb("");
        }

        /// <summary>
        /// Save mode hides all separators and the menu items tagged "A" and relabels the button;
        /// both modes then fill the list.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Mode == enumDialogMode.enm_Save)
            {
                this.Title = "DbBrowser for Save";

                foreach(var item in ContextMenu_ListView.Items)
                {
                    if (item.GetType() == typeof(System.Windows.Controls.Separator))
                    {
                        ((System.Windows.Controls.Separator)item).Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (item.GetType() == typeof(System.Windows.Controls.MenuItem))
                    {
                        if((string)((System.Windows.Controls.MenuItem)item).Tag == "A")
                        {
                            ((System.Windows.Controls.MenuItem)item).Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
                this.btnSearch.Content = "Save";
            }
            else
            {
                this.Title = "DbBrowser for Load";
            }

            SearchDb("");
        }

        /// <summary>
        /// Copies the chosen row's name into the search box, so in save mode Save prefills the name
        /// dialog with it.
        /// </summary>
        private void lvDb_Selected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var item = this.lvDb.SelectedItem as clsMacroIndex;
            if (item != null) this.TbxSearch.Text = item.Name;
        }
    }
}
