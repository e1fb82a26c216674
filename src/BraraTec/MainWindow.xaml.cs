/*
 * Runs a WPF editor that keeps a collection of display pages, shows them fifteen at a time in a 5
 * by 3 grid picked from a tree of page blocks, and sends each page's AT command macros over the
 * serial link held in myComm. thePages is the shared state: selecting a tree node calls
 * UpdateDataToView, which sets CurrentFirstPage, and the grid buttons map their cell positions
 * onto pages relative to it. Whole page collections are saved to and loaded from a local database
 * through the DbBrowser dialog. Sending all pages runs BatchSendProcess on a worker task guarded
 * by two ManualResetEvents, and status lines reach the UI through delegates that marshal onto the
 * window's dispatcher. MainWindow_Loaded must run first, because it opens the tables and creates
 * myComm.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using tons;
using MultiLanguageByJson;

using Microsoft.Win32;

namespace BraraTec
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Delegate types for the status callbacks. The constructor binds each field to the
        /// matching _f method, and the batch code calls UpdateStatus and BatchSendDone through
        /// these fields from a worker thread.
        /// </summary>
        public delegate void dgVoidFunction();
        public dgVoidFunction ClearStaus;
        public dgVoidFunction BatchSendDone;
        public delegate void dgVoidStringFunction(string cmd);
        public dgVoidStringFunction UpdateStatus;

        #region Member 初始化

        public MainWindow()
        {
            ClearStaus = _fClearStatus;
            UpdateStatus = _fUpdateStatus;
            BatchSendDone = _fBatchSendDone;
            // thePages is built before InitializeComponent, so handlers that write to it, such as
            // the wait-period TextChanged handlers, already have a target if the XAML raises them
            // while loading. Every later page loop is bounded by thePages.TotalPages.
            thePages = new clsPagesCollection();
            thePages.CreatePages(200);
            InitializeComponent();
            // The window is its own DataContext, so XAML bindings resolve against its public
            // members such as rm.
            DataContext = this;
            ImgReset = exTools.LoadBitmapImage("empty.png");

            // Every MessageBox text is looked up here. The strings come from JSON files in a
            // Languages folder under the current working directory, starting in English, and the
            // two language menu handlers switch culture later.
            MultiLingualService.Init(new MultiLanguageByJson.DB.JsonFileDB(Path.Combine(Environment.CurrentDirectory, "Languages")), true, "en");

            // All three control grids use one layout: the first index is the column (0 to 4) and
            // the second is the row (0 to 2). Cell [c, r] therefore shows page CurrentFirstPage +
            // r * 5 + c, so cell [2, 1] shows offset 7 of the current block.
            PageImages = new System.Windows.Controls.Image[5, 3];
            PageImages[0, 0] = ImagePage00;
            PageImages[0, 1] = ImagePage01;
            PageImages[0, 2] = ImagePage02;

            PageImages[1, 0] = ImagePage10;
            PageImages[1, 1] = ImagePage11;
            PageImages[1, 2] = ImagePage12;

            PageImages[2, 0] = ImagePage20;
            PageImages[2, 1] = ImagePage21;
            PageImages[2, 2] = ImagePage22;

            PageImages[3, 0] = ImagePage30;
            PageImages[3, 1] = ImagePage31;
            PageImages[3, 2] = ImagePage32;

            PageImages[4, 0] = ImagePage40;
            PageImages[4, 1] = ImagePage41;
            PageImages[4, 2] = ImagePage42;

            PageImagePath = new System.Windows.Controls.TextBox[5, 3];
            PageImagePath[0, 0] = ImagePath00;
            PageImagePath[0, 1] = ImagePath01;
            PageImagePath[0, 2] = ImagePath02;

            PageImagePath[1, 0] = ImagePath10;
            PageImagePath[1, 1] = ImagePath11;
            PageImagePath[1, 2] = ImagePath12;

            PageImagePath[2, 0] = ImagePath20;
            PageImagePath[2, 1] = ImagePath21;
            PageImagePath[2, 2] = ImagePath22;

            PageImagePath[3, 0] = ImagePath30;
            PageImagePath[3, 1] = ImagePath31;
            PageImagePath[3, 2] = ImagePath32;

            PageImagePath[4, 0] = ImagePath40;
            PageImagePath[4, 1] = ImagePath41;
            PageImagePath[4, 2] = ImagePath42;

            PageTitles = new System.Windows.Controls.Label[5, 3];
            PageTitles[0, 0] = PageTitle00;
            PageTitles[0, 1] = PageTitle01;
            PageTitles[0, 2] = PageTitle02;

            PageTitles[1, 0] = PageTitle10;
            PageTitles[1, 1] = PageTitle11;
            PageTitles[1, 2] = PageTitle12;

            PageTitles[2, 0] = PageTitle20;
            PageTitles[2, 1] = PageTitle21;
            PageTitles[2, 2] = PageTitle22;

            PageTitles[3, 0] = PageTitle30;
            PageTitles[3, 1] = PageTitle31;
            PageTitles[3, 2] = PageTitle32;

            PageTitles[4, 0] = PageTitle40;
            PageTitles[4, 1] = PageTitle41;
            PageTitles[4, 2] = PageTitle42;

            #region Create Tree

            // Builds a root node tagged -1 and one child node per block of pages. Each child's tag
            // is its first page number as text, and SelectedItemChanged parses that tag to choose
            // what the grid shows.
            TreeViewPageSelector.Items.Clear();
            TreeViewItem root = new TreeViewItem()
            {
                Header = "Pages",
                Tag = "-1",
                IsExpanded = true
            };

            // Integer division counts only full 15-page blocks. With a TotalPages of 200 this
            // gives 13 nodes, covering 0-14 through 180-194.
            for (int i = 0; i < thePages.TotalPages / 15; i++)
            {
                root.Items.Add(new TreeViewItem()
                {
                    Header = "Page " + (15 * i).ToString() + " - " + (15 * i + 14).ToString(),
                    Tag = (15 * i).ToString()
                });
            }
            // A final node always starts five pages before the end, covering 195-199 in that
            // example. Only five pages remain in it, so selecting it hides the grid's second and
            // third rows.
            root.Items.Add(new TreeViewItem()
            {
                Header = "Page " + (thePages.TotalPages - 5).ToString() + " - " + (thePages.TotalPages - 1).ToString(),
                Tag = (thePages.TotalPages - 5).ToString()
            });


            TreeViewPageSelector.Items.Add(root);
            #endregion

            #region Initial AT Command List
            // Maps each AT command code to a description and an enumUImode that names the kind of
            // input the command takes.
            AtCommands = new Dictionary<string, clsCommandStructure>()
            {
                {"AT10",new clsCommandStructure("Write an ASCII Character or String without designated background page",enumUImode.emm_Strings) },
                {"AT20",new clsCommandStructure("Write an ASCII Character or String with designated background page",enumUImode.emm_Strings) },
                {"AT90",new clsCommandStructure("Draw a line",enumUImode.emm_DrawObjectC) },
                {"AT91",new clsCommandStructure("Draw a rectangle",enumUImode.emm_DrawObjectC) },
                {"AT92",new clsCommandStructure("Draw a solid rectangle",enumUImode.emm_DrawObjectC) },

                {"AT94",new clsCommandStructure("Draw a circle",enumUImode.emm_DrawObjectB) },
                {"AT95",new clsCommandStructure("Draw a solid circle",enumUImode.emm_DrawObjectB) },
                {"AT96",new clsCommandStructure("Draw a tip upward triangle",enumUImode.emm_DrawObjectB) },
                {"AT97",new clsCommandStructure("Draw a solid tip upward triangle",enumUImode.emm_DrawObjectB) },
                {"AT98",new clsCommandStructure("Draw a tip downward triangle",enumUImode.emm_DrawObjectB) },
                {"AT99",new clsCommandStructure("Draw a solid tip downward triangle",enumUImode.emm_DrawObjectB) },

                {"AT9A",new clsCommandStructure("Draw a tip leftward triangle",enumUImode.emm_DrawObjectB) },
                {"AT9B",new clsCommandStructure("Draw a solid tip leftward triangle",enumUImode.emm_DrawObjectB) },
                {"AT9C",new clsCommandStructure("Draw a tip rightward triangle",enumUImode.emm_DrawObjectB) },
                {"AT9D",new clsCommandStructure("Draw a solid tip rightward triangle",enumUImode.emm_DrawObjectB) },
                {"AT9E",new clsCommandStructure("Draw a pixel",enumUImode.emm_DrawObjectA) },

                {"ATC0",new clsCommandStructure("Setup color of fonts in quardrant 1 to 8",enumUImode.emm_SetColor) },
                {"ATC1",new clsCommandStructure("Setup color of fonts in quardrant 1 to 4",enumUImode.emm_SetColor) },
                {"ATC2",new clsCommandStructure("Setup color of fonts in quardrant 5 to 8 ",enumUImode.emm_SetColor) },
                {"ATC3",new clsCommandStructure("Setup color of fonts in designated Quadrant",enumUImode.emm_SetColor) },

                {"ATD2",new clsCommandStructure("Clear front page display",enumUImode.emm_SimpleCommand) },
                {"ATF2",new clsCommandStructure("Setup backlight brightness ",enumUImode.emm_Range) },
                {"ATF3",new clsCommandStructure("Erase corresponed falsh memory",enumUImode.emm_Range) },
                {"ATF7",new clsCommandStructure("Turn front page display 90 degree left",enumUImode.emm_YesNo) },
                {"ATFC",new clsCommandStructure("Change Background display to designated page",enumUImode.emm_Range) },

            };

            #endregion
        }

        /// <summary>
        /// Both tables are opened in MainWindow_Loaded and keyed on the lower-cased Name. dbMacros
        /// stores whole page collections, and dbIndex stores the entries handed to DbBrowser.
        /// </summary>
        public EzLiteDB theDatabase = new EzLiteDB();
        public EzTable<clsPagesCollection>? dbMacros;
        public EzTable<clsMacroIndex>? dbIndex;
        BitmapImage ImgReset;

        /// <summary>
        /// Every editing and send handler works on this page collection, and loading a macro
        /// replaces the instance.
        /// </summary>
        public clsPagesCollection thePages;
        public clsResourceManager rm { get; } = new clsResourceManager();
        /// <summary>
        /// The serial link wrapper is first created in MainWindow_Loaded, and going offline
        /// replaces it with a fresh instance.
        /// </summary>
        public clsCommSet myComm;

        public System.Windows.Controls.Image[,] PageImages;
        public System.Windows.Controls.TextBox[,] PageImagePath;
        public System.Windows.Controls.Label[,] PageTitles;

        public Dictionary<string, clsCommandStructure> AtCommands;

        /// <summary>
        /// Both events are ManualResetEvent, so a WaitOne(0) only reports the signal; it stays set
        /// until Reset.
        /// </summary>
        public ManualResetEvent NotifyForStopBatch = new ManualResetEvent(false);
        /// <summary>
        /// Set while a send-all batch runs and reset by _fBatchSendDone. Every send handler tests
        /// it with WaitOne(0) and refuses to start while it is set.
        /// </summary>
        public ManualResetEvent BatchOperationWorking = new ManualResetEvent(false);

        #endregion

        #region Language 語言和説明
        private void LanguageSwitchToEn_Click(object sender, RoutedEventArgs e)
        {
            MultiLingualService.UpdateCulture("en");
        }

        private void LanguageSwitchToTW_Click(object sender, RoutedEventArgs e)
        {
            MultiLingualService.UpdateCulture("zh-TW");
        }
        #endregion
        //====================================================================
        #region 通訊

        private void btnDoConnect_Click(object sender, RoutedEventArgs e)
        {
            // The dialog only supplies a port name and speed, and nothing is opened unless it
            // returns true.
            DialogCommSet portInput = new DialogCommSet();

            if (portInput.ShowDialog() == true)
            {
                string portName = portInput.PortName;
                int portSpeed = portInput.PortSpeed;

                if (myComm.UartConnect(portName, portSpeed))
                {
                    // After connecting, the display resolution is requested and atfd=(0) is sent,
                    // followed by a 100 ms pause before the message box. The send handlers later
                    // refuse to run while myComm.resinfo reports a zero width or height.
                    myComm.GetResolution();
                    myComm.SendTextEx("atfd=(0)", -1);
                    Thread.Sleep(100);
                    MessageBox.Show(MultiLingualService.Get("CommSuccess"), MultiLingualService.Get("CommOK"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(MultiLingualService.Get("CommConnectFail"), MultiLingualService.Get("CommError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }



        private void btnDoOffline_Click(object sender, RoutedEventArgs e)
        {
            // The old link is closed and a new clsCommSet takes its place, so later handlers still
            // find a non-null myComm to query.
            myComm.CloseAll();
            myComm = new clsCommSet();
            MessageBox.Show(MultiLingualService.Get("CommRelease"), MultiLingualService.Get("CommReleaseT"), MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion
        //====================================================================
        #region Database related
        private void btnLoadMacros_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives both tables, and the Name of the entry it returns in
            // SelectedItem is then looked up in dbMacros.
            DbBrowser theDialog = new DbBrowser();
            theDialog.Mode = DbBrowser.enumDialogMode.enm_Load;
            theDialog.dbIndex = dbIndex;
            theDialog.dbMacros = dbMacros;

            if (theDialog.ShowDialog() == true)
            {
                Cursor cr = Cursor;
                Mouse.SetCursor(Cursors.Wait);
                // Only the first match replaces thePages. When nothing matches, the current pages
                // stay as they are.
                var s = dbMacros.Find("Name", theDialog.SelectedItem.Name);
                if (s != null && s.Count() > 0)
                {
                    thePages = s.First();
                    // Reselecting the first tree block reloads the grid. Because that block starts
                    // at page 0, it also loads the collection's CAN ids and wait periods into
                    // their boxes.
                    SetTvPagestoFirstPage();
                }
                Mouse.SetCursor(cr);
            }
            return;
        }

        private void btnSaveMacros_Click(object sender, RoutedEventArgs e)
        {
            DbBrowser theDialog = new DbBrowser();
            theDialog.Mode = DbBrowser.enumDialogMode.enm_Save;
            theDialog.dbIndex = dbIndex;
            theDialog.dbMacros = dbMacros;


            if (theDialog.ShowDialog() == true)
            {
                Cursor cr = Cursor;
                Mouse.SetCursor(Cursors.Wait);
                // Replacing updates the existing index entry and the stored collection, while the
                // other branch adds new ones. In both cases the collection takes the name chosen
                // in the dialog before it is stored.
                if (theDialog.bReplaceOriginal == true)
                {
                    dbIndex.Update(theDialog.SelectedItem);          //Index subitem will be replace
                    thePages.Name = theDialog.SelectedItem.Name;
                    dbMacros.Update(thePages);

                }
                else
                {
                    dbIndex.Add(theDialog.SelectedItem);             // Index subitem will be added
                    thePages.Name = theDialog.SelectedItem.Name;
                    // Id is cleared before Add, so the new record does not carry the id of the
                    // collection it was loaded from.
                    thePages.Id = 0;
                    dbMacros.Add(thePages);
                }
                Mouse.SetCursor(cr);
            }

        }

        #endregion


        //====================================================================
        #region TreeViewPageSelector

        private int TvMenuCopySource = -1;

        /// <summary>
        /// Parses a comma-separated tag into integers, and the array gets one extra trailing slot
        /// left at 0. A tree tag "15" gives {15, 0}, and a grid tag "2,1" gives {2, 1, 0}. Each
        /// part goes through Convert.ToInt16, so text that is not numeric or is out of range
        /// throws.
        /// </summary>
        private void ConvertTagToIndexes(string tag, out int[] index)
        {
            var idx = tag.Split(',');
            index = new int[idx.Length + 1];

            for (var i = 0; i < idx.Length; i++)
                index[i] = Convert.ToInt16(idx[i]);
        }


        /// <summary>
        /// Returns the Tag of the ContextMenu that owns the clicked MenuItem as an int. A null tag
        /// converts to 0, and text that does not parse is rethrown as a plain Exception.
        /// </summary>
        private int GetContextMenuIndex(object sender)
        {
            string? tag = ((ContextMenu)((MenuItem)sender).Parent).Tag as string;
            try
            {
                return Convert.ToInt32(tag);
            }
            catch
            {
                throw (new Exception("Invalide Context Menu Index"));
            }
        }


        private void OnTvMenuClear(object sender, RoutedEventArgs e)
        {
            // Clearing also cancels any pending copy and removes its yellow marker.
            TreeViewItem selected = TreeViewPageSelector.SelectedItem as TreeViewItem;
            TvMenuCopySource = -1;
            TreeViewPageSelector.Background = Brushes.Transparent;

            if (selected == null)
            {
                MessageBox.Show(MultiLingualService.Get("SelectNothing"), MultiLingualService.Get("SelectNothingT"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            int[] pageNumbers;
            ConvertTagToIndexes((string)selected.Tag, out pageNumbers);


            // Resets up to 15 pages starting at the block's first page and stops at TotalPages;
            // each page is passed its own number.
            for (int i = 0; i < 15; i++)
            {
                if (i + pageNumbers[0] >= thePages.TotalPages) break;
                clsPageContent p = thePages.GetPage(pageNumbers[0] + i);
                p.Reset(pageNumbers[0] + i);
            }
            // Redrawing at the cleared block also makes it the current block.
            UpdateDataToView(pageNumbers[0]);
        }

        private void OnTvMenuCopy(object sender, RoutedEventArgs e)
        {
            TreeViewItem selected = TreeViewPageSelector.SelectedItem as TreeViewItem;
            TvMenuCopySource = -1;

            if (selected == null)
            {
                MessageBox.Show(MultiLingualService.Get("SelectNothing"), MultiLingualService.Get("SelectNothingT"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            int[] pageNumbers;
            ConvertTagToIndexes((string)selected.Tag, out pageNumbers);
            // Copy only records the block's first page in TvMenuCopySource and tints the tree
            // yellow; -1 means nothing is copied. No page data is taken yet, so edits made to the
            // source before pasting are included.
            TvMenuCopySource = pageNumbers[0];
            TreeViewPageSelector.Background = Brushes.LightYellow;

        }

        private void OnTvMenuPaste(object sender, RoutedEventArgs e)
        {
            // The tint is cleared first, so it disappears even when the paste is refused.
            TreeViewPageSelector.Background = Brushes.Transparent;

            TreeViewItem selected = TreeViewPageSelector.SelectedItem as TreeViewItem;
            if (selected == null || TvMenuCopySource < 0)
            {
                TvMenuCopySource = -1;
                MessageBox.Show(MultiLingualService.Get("SelectNothing"), MultiLingualService.Get("SelectNothingT"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            int[] pageNumbers;
            ConvertTagToIndexes((string)selected.Tag, out pageNumbers);
            int to = pageNumbers[0];

            // Pasting a block onto itself does nothing. Page to + i is paired with source page
            // TvMenuCopySource + i, and the bound is checked against both blocks.
            if (to != TvMenuCopySource)
            {
                for (int i = 0; i < 15; i++)
                {
                    if (i + pageNumbers[0] >= thePages.TotalPages || TvMenuCopySource + i >= thePages.TotalPages) break;
                    clsPageContent p = thePages.GetPage(TvMenuCopySource + i);
                    thePages.GetPage(to + i).Copy(ref p);
                }
                UpdateDataToView(to);
            }
            // The source is cleared after every paste attempt, so each copy allows a single paste.
            TvMenuCopySource = -1;
        }

        #endregion
        //====================================================================
        #region Global Control Events
        private void TxtImageWaitPeriod_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only non-empty decimal text updates ImageWaitPeriod, and any other text leaves the
            // previous value in place. The value is passed to GetMacros whenever a page is sent.
            if (((TextBox)sender).Text != string.Empty && exTools.fCheckNumberFormat(((TextBox)sender).Text, exTools.enumNumberCheckFormat.ncfNumberInDecimal))
            {
                thePages.ImageWaitPeriod = Convert.ToInt32(((TextBox)sender).Text);
            }
        }

        private void TxtCommandWaitPeriod_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (((TextBox)sender).Text != string.Empty && exTools.fCheckNumberFormat(((TextBox)sender).Text, exTools.enumNumberCheckFormat.ncfNumberInDecimal))
            {
                thePages.CommandWaitPeriod = Convert.ToInt32(((TextBox)sender).Text);
            }
        }

        #endregion
        //====================================================================
        #region Methods

        public void SetImageToPage(int[] index, string path)
        {
            string reducedpath = string.Empty;

            // A path under the application folder is stored as '#' plus the rest. With a base
            // directory of D:\Tool\, the file D:\Tool\img\a.png becomes #img\a.png.
            // UpdateDataToView and btnSendPage_Click expand the '#' against the base directory at
            // the time of use.
            if (path.StartsWith(AppContext.BaseDirectory))
                reducedpath = "#" + path.Substring(AppContext.BaseDirectory.Length);
            else
                reducedpath = path;

            // The page number follows the grid layout: column index[0] plus five times row
            // index[1], offset by the current block's first page.
            thePages.GetPage(thePages.CurrentFirstPage + (index[1] * 5 + index[0])).ImagePath = reducedpath;

            // The image is loaded from the full path, while the text box shows the reduced one.
            BitmapImage im = exTools.LoadBitmapImage(path);

            PageImages[index[0], index[1]].Source = im;
            PageImagePath[index[0], index[1]].Text = reducedpath;
            PageTitles[index[0], index[1]].Content = "Page " + (thePages.CurrentFirstPage + (index[1] * 5 + index[0])).ToString();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Loads the block starting at firstPage into the grid and makes it current through
        /// CurrentFirstPage. SetImageToPage and btnSendPage_Click use that value to map cells to
        /// pages.
        /// </summary>
        private void UpdateDataToView(int firstPage)
        {
            // Only the block starting at page 0 also fills the collection-wide CAN id and
            // wait-period boxes. Setting the wait-period text raises their TextChanged handlers,
            // which write the same values back.
            if (firstPage == 0)
            {
                TxtCanIdInput.Text = thePages.TxtCANidInput;
                TxtCanIdOutput.Text = thePages.TxtCANidOutput;

                TxtCommandWaitPeriod.Text = thePages.CommandWaitPeriod.ToString();
                TxtImageWaitPeriod.Text = thePages.ImageWaitPeriod.ToString();
            }


            thePages.CurrentFirstPage = firstPage;
            int x, y;
            BitmapImage? im;
            string lpath;
            for (int i = 0; i < 15; i++)
            {
                if (thePages.CurrentFirstPage + i >= thePages.TotalPages)
                    break;

                // Offset i goes to column i % 5 and row i / 5, so i = 7 lands in [2, 1]. Offsets
                // past TotalPages are skipped and those cells keep their previous content.
                x = i / 5;
                y = i % 5;
                PageTitles[y, x].Content = "Page " + (thePages.CurrentFirstPage + i).ToString();
                lpath = thePages.GetPage(thePages.CurrentFirstPage + i).ImagePath;
                if (lpath != null && lpath.Length > 0)
                {
                    // A '#' prefix is expanded back to the application folder. If loading yields
                    // null, the path box is left empty even though the page still holds the path.
                    im = exTools.LoadBitmapImage(lpath[0] == '#' ? AppContext.BaseDirectory + lpath.Substring(1) : lpath);
                    PageImages[y, x].Source = im;
                    PageImagePath[y, x].Text = im != null ? lpath : string.Empty;
                }
                else
                {
                    PageImages[y, x].Source = null;
                    PageImagePath[y, x].Text = string.Empty;
                }
                PageImages[y, x].Refresh();
            }

            return;
        }

        #endregion
        //====================================================================
        #region Load Image Button Click


        private void BtnLoadImage_Click(object sender, RoutedEventArgs e)
        {
            int[] index;

            // The button's tag names its grid cell as column,row.
            string? tag = (string)((Button)sender).Tag;
            ConvertTagToIndexes(tag, out index);

            OpenFileDialog opd = new OpenFileDialog();
            opd.Filter = "Image Files (*.bmp;*.jpg;*.jpeg,*.png)|*.BMP;*.JPG;*.JPEG;*.PNG";
            if (opd.ShowDialog() == true)
            {
                SetImageToPage(index, opd.FileName);
            }
        }

        #endregion
        //====================================================================
        #region Button Click
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            bool bError = false;
            // Opens tons.dat, resolved against the working folder, and then both tables. Any
            // failure or exception sets bError, which shows a warning and closes the window.
            if (theDatabase.Open("tons.dat", "Password=DB_PASSWORD_PLACEHOLDER", out var err) == false)
            {
                bError = true;
            }
            else
            {
                try
                {
                    dbMacros = theDatabase.OpenTable<clsPagesCollection>("TableMacros");
                    dbMacros.SetPrimaryKey(x => x.Name.ToLower(), true);
                    if (dbMacros == null)
                    {
                        bError = true;
                    }

                    dbIndex = theDatabase.OpenTable<clsMacroIndex>("TableIndex");
                    dbIndex.SetPrimaryKey(x => x.Name.ToLower(), true);
                    if (dbIndex == null)
                    {
                        bError = true;
                    }
                }
                catch (Exception)
                {
                    bError = true;
                }
            }
            if (bError)
            {
                MessageBox.Show(MultiLingualService.Get("DbAccessError"), MultiLingualService.Get("DbError"), MessageBoxButton.OK, MessageBoxImage.Warning);
                this.Close();
            }


            Title = "Alritix - Easy TFT LCD V1.15";
            // myComm is first created here, so the connect, offline and send handlers rely on the
            // window having loaded.
            myComm = new clsCommSet();

            // Selecting the first block fills the grid through SelectedItemChanged.
            SetTvPagestoFirstPage();
        }

        /// <summary>
        /// Selecting the root first moves the selection off the child node. Selecting the child
        /// afterwards then raises SelectedItemChanged and reloads the grid, even if that child was
        /// already selected. The root's -1 tag makes the intermediate event return at once.
        /// </summary>
        private void SetTvPagestoFirstPage(int idx = 0)
        {
            TreeViewItem? subRoot;
            subRoot = TreeViewPageSelector.Items[0] as TreeViewItem;

            subRoot.IsSelected = true;
            var first = subRoot.Items[idx] as TreeViewItem;
            first.IsSelected = true;
        }


        /// <summary>
        /// Sends the single page under the clicked cell on the UI thread, so the window does not
        /// respond until its macros have gone out. It needs, in this order, a known resolution, no
        /// running batch, a non-empty image path, an existing image file and a created UART device.
        /// </summary>
        private void btnSendPage_Click(object sender, RoutedEventArgs e)
        {
            int[] index;

            string? tag = (string?)((Button)sender).Tag;
            ConvertTagToIndexes(tag, out index);

            if (myComm.resinfo.Width == 0 || myComm.resinfo.Height == 0)
            {
                MessageBox.Show(MultiLingualService.Get("NoResinfoError"), MultiLingualService.Get("NoResinfoErrorT"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (BatchOperationWorking.WaitOne(0))
            {
                MessageBox.Show(MultiLingualService.Get("BatchWorking"), MultiLingualService.Get("BatchWorkingT"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The status list is cleared so that it shows only this page's commands.
            _fClearStatus();

            clsPageContent thePage = thePages.GetPage(thePages.CurrentFirstPage + (index[1] * 5 + index[0]));
            if (thePage.ImagePath != null && thePage.ImagePath.Length > 0)
            {
                var path = thePage.ImagePath[0] == '#' ? AppContext.BaseDirectory + thePage.ImagePath.Substring(1) : thePage.ImagePath;
                if (System.IO.File.Exists(path))
                {
                    if (myComm.uart.IsDeviceCreated)
                    {
                        // The per-page overload records send failures in thePages.LastReport.
                        BatchSendProcess(thePages, thePages.CurrentFirstPage + (index[1] * 5 + index[0]));
                        MessageBox.Show(MultiLingualService.Get("SendingOK"), MultiLingualService.Get("Done"), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show(MultiLingualService.Get("CommPortFail"), MultiLingualService.Get("CommNotSet"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                }
            }
            else
            {
                MessageBox.Show(MultiLingualService.Get("Nothingtosend"), MultiLingualService.Get("NothingtosendT"), MessageBoxButton.OK, MessageBoxImage.Information);
            }



        }


        /// <summary>
        /// Starts a background send of every page. The stop flag is reset and the stop button is
        /// enabled before the device check. Only when the UART exists does the method set
        /// BatchOperationWorking, tint the button orange and hand the work to Task.Run.
        /// </summary>
        private void btnSendAllPages_Click(object sender, RoutedEventArgs e)
        {
            if (myComm.resinfo.Width == 0 || myComm.resinfo.Height == 0)
            {
                MessageBox.Show(MultiLingualService.Get("NoResinfoError"), MultiLingualService.Get("NoResinfoErrorT"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (BatchOperationWorking.WaitOne(0))
            {
                MessageBox.Show(MultiLingualService.Get("BatchWorking"), MultiLingualService.Get("BatchWorkingT"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            btnStopBatch.IsEnabled = true;
            NotifyForStopBatch.Reset();
            _fClearStatus();

            if (myComm.uart.IsDeviceCreated)
            {
                // The flag is set on the UI thread before the task is queued, so a click that
                // arrives before the worker starts is already refused.
                BatchOperationWorking.Set();
                btnSendAllPages.Background = Brushes.Orange;
                Task.Run(() =>
                {
                    BatchSendProcess(thePages);
                    // BatchSendDone runs when BatchSendProcess returns, whether the batch finished
                    // or was stopped.
                    BatchSendDone();
                });
            }
            else
            {
                MessageBox.Show(MultiLingualService.Get("CommPortFail"), MultiLingualService.Get("CommNotSet"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }


        }

        private void btnStopBatch_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the signal. BatchSendProcess polls it before each page and not between a
            // page's commands, so the page being sent finishes before the batch stops.
            NotifyForStopBatch.Set();
        }

        /// <summary>
        /// Sends every page in order and checks the stop event before each one; a stop returns at
        /// once and skips the trailing commands. After the last page it sends the CAN output port
        /// command, a wait, the CAN input port command and another wait. Failures in these trailing
        /// commands are logged to LastReport with page -1.
        /// </summary>
        public void BatchSendProcess(clsPagesCollection data)
        {
            for (int i = 0; i < data.TotalPages; i++)
            {
                if (NotifyForStopBatch.WaitOne(0) == true)
                {
                    return;
                }
                // Sleep(0) only gives up the rest of the time slice to other ready threads.
                Thread.Sleep(0);
                BatchSendProcess(data, i);
            }

            string cmd = myComm.GetCANOutputPort(ref data);
            if (myComm.SendAtCommand(cmd, out var err) == false)
            {
                data.LastReport.Add(new clsErrorReport(-1, cmd, err));
            }

            // The wait command carries CommandWaitPeriod as decimal text, so a period of 50 gives
            // @W50.
            cmd = "@W" + data.CommandWaitPeriod.ToString();
            if (myComm.SendAtCommand(cmd, out err) == false)
            {
                data.LastReport.Add(new clsErrorReport(-1, cmd, err));
            }

            cmd = myComm.GetCANInputPort(ref data);
            if (myComm.SendAtCommand(cmd, out err) == false)
            {
                data.LastReport.Add(new clsErrorReport(-1, cmd, err));
            }

            cmd = "@W" + data.CommandWaitPeriod.ToString();
            if (myComm.SendAtCommand(cmd, out err) == false)
            {
                data.LastReport.Add(new clsErrorReport(-1, cmd, err));
            }
        }

        /// <summary>
        /// Sends the macro list of page tn, which GetMacros builds from the collection's command
        /// and image wait periods. Each command is shown in the status list first, and empty
        /// entries are shown but not sent. Failures are collected with the page number, then either
        /// become LastReport when none exists yet or are appended to it.
        /// </summary>
        public void BatchSendProcess(clsPagesCollection data, int tn)
        {
            string cmd;
            Exception err;
            List<clsErrorReport> errReport = new List<clsErrorReport>();
            // CurrentDispatcher belongs to whichever thread runs this method. _fUpdateStatus
            // marshals onto the window's own dispatcher, so the status list is updated from either
            // the UI thread or the batch task.
            System.Windows.Threading.Dispatcher ui = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            List<string> macros = data.GetPage(tn).GetMacros(data.CommandWaitPeriod, data.ImageWaitPeriod);
            // Checked once, after the macros are built and before any is sent; a stop raised later
            // lets this page finish.
            if (NotifyForStopBatch.WaitOne(0) == true)
            {
                return;
            }
            for (int m = 0; m < macros.Count; m++)
            {
                Thread.Sleep(0);
                cmd = macros[m];
                ui.Invoke(UpdateStatus, cmd);

                if (cmd.Length > 0)
                {
                    if (myComm.SendAtCommand(cmd, out err) == false)
                    {
                        errReport.Add(new clsErrorReport(tn, cmd, err));
                    }
                    Thread.Sleep(0);
                }
            }

            if (data.LastReport == null)
            {
                data.LastReport = errReport;
            }
            else
            {
                foreach (var item in errReport)
                {
                    data.LastReport.Add(item);
                }
            }
            return;
        }



        #endregion
        //====================================================================
        #region Useful Control
        public void _fClearStatus()
        {
            // Each of these helpers runs its body through the window's Dispatcher.Invoke, so it
            // can be called from the batch task. The caller waits until the UI work is done.
            this.Dispatcher.Invoke(() =>
            {
                cmbxStatus.Items.Clear();
                cmbxStatus.Text = string.Empty;
                cmbxStatus.Refresh();
            });
        }

        public void _fUpdateStatus(string cmd)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Each command is appended and also set as the combo box text, so the latest line
                // stays visible.
                cmbxStatus.Items.Add(cmd);
                cmbxStatus.Text = cmd;
                cmbxStatus.Refresh();
            });
        }

        public void _fBatchSendDone()
        {
            // Restores the button's gray background, disables stop and resets both events, so a
            // new batch or single send can start. Because Invoke waits, the batch task stays
            // blocked until this message box is dismissed.
            this.Dispatcher.Invoke(() =>
            {
                btnSendAllPages.Background = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
                btnStopBatch.IsEnabled = false;
                BatchOperationWorking.Reset();
                NotifyForStopBatch.Reset();
                MessageBox.Show(MultiLingualService.Get("SendingOK"), MultiLingualService.Get("Done"), MessageBoxButton.OK, MessageBoxImage.Information);
                btnStopBatch.Refresh();
            });
            
        }


        #endregion
        //====================================================================
        #region Special Control

        private void SpecialAtCmd_Click(object sender, RoutedEventArgs e)
        {
            Exception err;
            string cmd = string.Empty;
            // The button's tag picks which row of text boxes builds the command. Their text is
            // inserted verbatim between the parentheses, so tag "2" with 5 and 3 gives atc0=(5,3).
            // Tag "6" sends the free text as typed, and tags "8" and "9" send the CAN port
            // commands. Any other tag leaves cmd empty and shows the nothing-to-send message.
            string tag = (string)((Button)sender).Tag;

            if (BatchOperationWorking.WaitOne(0))
            {
                MessageBox.Show(MultiLingualService.Get("BatchWorking"), MultiLingualService.Get("BatchWorkingT"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            switch (tag)
            {
                case "0":
                    cmd = "atd2=()";
                    break;
                case "1":
                    cmd = "atfc=(" + TxtSpecialAtC_2_1.Text + ")";
                    break;
                case "2":
                    cmd = "atc0=(" + TxtSpecialAtC_3_1.Text + ","
                                   + TxtSpecialAtC_3_2.Text + ")";
                    break;
                case "3":
                    cmd = "atc3=(" + TxtSpecialAtC_4_1.Text + ","
                                   + TxtSpecialAtC_4_2.Text + ","
                                   + TxtSpecialAtC_4_3.Text + ")";
                    break;
                case "4":
                    cmd = "at10=(" + TxtSpecialAtC_5_1.Text + ","
                                   + TxtSpecialAtC_5_2.Text + ","
                                   + TxtSpecialAtC_5_3.Text + ","
                                   + TxtSpecialAtC_5_4.Text + ")";
                    break;
                case "5":
                    cmd = "at20=(" + TxtSpecialAtC_6_1.Text + ","
                                   + TxtSpecialAtC_6_2.Text + ","
                                   + TxtSpecialAtC_6_3.Text + ","
                                   + TxtSpecialAtC_6_4.Text + ","
                                   + TxtSpecialAtC_6_5.Text + ")";
                    break;
                case "6":
                    cmd = TxtSpecialAtC_7_1.Text;
                    break;
                case "8":
                    cmd = myComm.GetCANInputPort(ref thePages);
                    break;
                case "9":
                    cmd = myComm.GetCANOutputPort(ref thePages);
                    break;
            }
            if (cmd.Length > 0)
            {
                if (myComm.uart.IsDeviceCreated)
                {
                    // A failed send shows its error instead of the success message.
                    if (myComm.SendAtCommand(cmd, out err))
                        MessageBox.Show(MultiLingualService.Get("SendingOK"), MultiLingualService.Get("Done"), MessageBoxButton.OK, MessageBoxImage.Information);
                    else
                        MessageBox.Show(err?.Message ?? cmd, MultiLingualService.Get("CommError"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    MessageBox.Show(MultiLingualService.Get("CommPortFail"), MultiLingualService.Get("CommNotSet"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // This pause of CommandWaitPeriod milliseconds runs on the UI thread after every
                // non-empty command, even when the port was not set.
                Thread.Sleep(thePages.CommandWaitPeriod);
            }
            else
            {
                MessageBox.Show(MultiLingualService.Get("Nothingtosend"), MultiLingualService.Get("NothingtosendT"), MessageBoxButton.OK, MessageBoxImage.Information);
            }


        }




        private void TxtCanIdInput_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Normalises the typed CAN id by converting the hex text to bytes and back. The result
            // is stored with a 0X prefix in both the box and thePages, replacing what was typed.
            string? filteredString = (sender as TextBox)?.Text;
            if (filteredString == null)
                return;

            byte[] t = filteredString.fGetBinaryFromHex();
            filteredString = t.fGetHexFromBinary();

            TxtCanIdInput.Text = thePages.TxtCANidInput = "0X" + filteredString;

        }


        private void TxtCanIdOutput_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Applies the same normalisation to the output id, which is stored in TxtCANidOutput.
            string? filteredString = (sender as TextBox)?.Text;
            if (filteredString == null)
                return;

            byte[] t = filteredString.fGetBinaryFromHex();
            filteredString = t.fGetHexFromBinary();

            TxtCanIdOutput.Text = thePages.TxtCANidOutput = "0X" + filteredString;
        }
        #endregion


        //====================================================================
        #region Events
        private void TreeViewPageSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Shows the block named by the selected node's tag, and ignores the root with its -1
            // tag. The last block starts at TotalPages - 5 and has only five pages, so the second
            // and third grid rows are collapsed. Any other block makes them visible again.
            Cursor cr = Cursor;
            Mouse.SetCursor(Cursors.Wait);
            var selected = (TreeViewItem)((TreeView)sender).SelectedItem;
            if ((string)selected.Tag == "-1") { return; }
            int[] pageNumbers;

            ConvertTagToIndexes((string)selected.Tag, out pageNumbers);

            if (pageNumbers[0] == thePages.TotalPages - 5)
            {
                SPblock01.Visibility = SPblock11.Visibility = SPblock21.Visibility = SPblock31.Visibility = SPblock41.Visibility =
                    SPblock02.Visibility = SPblock12.Visibility = SPblock22.Visibility = SPblock32.Visibility = SPblock42.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (SPblock01.Visibility == System.Windows.Visibility.Collapsed)
                {
                    SPblock01.Visibility = SPblock11.Visibility = SPblock21.Visibility = SPblock31.Visibility = SPblock41.Visibility =
                    SPblock02.Visibility = SPblock12.Visibility = SPblock22.Visibility = SPblock32.Visibility = SPblock42.Visibility = System.Windows.Visibility.Visible;
                }
            }

            // Loading the block also sets CurrentFirstPage, which the grid's load and send buttons
            // rely on.
            UpdateDataToView(pageNumbers[0]);
            Mouse.SetCursor(cr);
        }

        #endregion


    }
}
