/*
 * Holds a whole project of page scripts with its settings: a name, times, two CAN ID strings, the
 * UI language, wait periods and a dictionary of clsPageContent keyed by page number. CreatePages
 * fills that dictionary with empty pages 0 to totalPages-1. GetPage looks a page up, clamping
 * numbers past the end and adding a blank page when the key is absent. Copy takes over another
 * project's name, times, IDs, language, image path, pages and last report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BraraTec
{
    /// <summary>
    /// Define a 3552 TFT update scripts file.
    /// Important information includes:
    ///     Name of the file.
    ///     Creation time.
    ///     Last update reference time
    ///     Total pages.
    ///     Commands string filed for each page.
    /// </summary>
    public class clsPagesCollection
    {
        #region Database ID
        public int Id { get; set; }
        #endregion

        #region File Name
        public string Name { get; set; }
        #endregion

        #region TFT total pages.
        public int TotalPages { get; set; }
        #endregion

        #region Creation time.
        public DateTime CreateTime { get; set; }
        #endregion

        #region Last updated time
        public DateTime LastRun { get; set; }
        #endregion

        #region CAN ID value of the loader id to talk with from.
        public string TxtCANidInput { get; set; }
        #endregion

        #region CAN ID value of the loader id to talk with to.
        public string TxtCANidOutput { get; set; }
        #endregion

        #region Language to be used on the UI.
        public string Language { get; set; }
        #endregion

        #region Last image path for preview.
        public string LastImagePath { get; set; }
        #endregion

        /// <summary>
        /// A 3552 page scripts is defined as a collection format. 
        /// 3552 command format will divide the commands into schedule of each pages.
        /// 
        /// To speed up the search, clsPagesCollection is implemented in a Dictionary format.
        /// </summary>
        #region Macro string collection for each page.
        public Dictionary<int, clsPageContent> Pages { get; set; }
        #endregion

        /// <summary>
        /// Error reports of the last check.
        /// </summary>
        #region Syntex error report.
        public List<clsErrorReport> LastReport { get; set; }
        #endregion

        #region Command wait period.
        public int CommandWaitPeriod { get; set; }
        #endregion

        #region Image preview wait period.
        public int ImageWaitPeriod { get; set; }
        #endregion

        #region The anchor page to be shown on the UI.
        public int CurrentFirstPage { get; set; }
        #endregion

        /// <summary>
        /// A new project has TotalPages 200 but an empty Pages dictionary; GetPage still works
        /// before CreatePages because it adds any page it cannot find.
        /// </summary>
        public clsPagesCollection()
        {
            Id = 0;
            TotalPages = 200;
            CommandWaitPeriod = 50;
            ImageWaitPeriod = 50;
            CurrentFirstPage = 0;
            Name = string.Empty;
            Language = CultureInfo.CurrentCulture.Name;
            TxtCANidInput = "0x0588";
            TxtCANidOutput = "0x00F6";
            LastImagePath = "C:\\";
            Pages = new Dictionary<int, clsPageContent>();
            LastReport = new List<clsErrorReport>();
        }

        /// <summary>
        /// 建立指定頁數的指令集Dictionary架構
        /// </summary>
        #region Create Pages.
        public void CreatePages(int totalPages = 200)
        {
            this.TotalPages = totalPages;
            // Clearing first means that rerunning with a smaller count leaves no pages beyond the
            // new range.
            this.Pages.Clear();
            clsPageContent page;
            for (int i = 0; i < totalPages; i++)
            {
                page = new clsPageContent();
                page.Reset(i);
                this.Pages.Add(i, page);
            }
        }
        #endregion

        #region Copy work project.
        public void Copy(clsPagesCollection source)
        {
            this.Name = source.Name;
            this.CreateTime = source.CreateTime;
            this.LastRun = source.LastRun;
            this.TxtCANidInput = source.TxtCANidInput;
            this.TxtCANidOutput = source.TxtCANidOutput;
            this.Pages.Clear();
            // Only the page references are copied, so both projects share the same clsPageContent
            // objects, and a change made through one shows in the other.
            foreach (int key in source.Pages.Keys)
            {
                this.Pages.Add(key, source.Pages[key]);
            }
            this.Language = source.Language;
            this.LastReport.Clear();
            foreach (var item in source.LastReport)
            {
                this.LastReport.Add(item);
            }
            // Id, TotalPages, the two wait periods and CurrentFirstPage are not taken from source
            // and keep this project's values.
            this.LastImagePath = source.LastImagePath;
        }
        #endregion

        #region Get a page macro set for execution.
        public clsPageContent GetPage(int pageNo)
        {
            // Numbers past the end are clamped to the last page: with TotalPages 200, a request
            // for page 250 returns page 199. Negative numbers are not clamped and go straight to
            // the lookup.
            if (pageNo >= TotalPages)
            {
                pageNo = TotalPages-1;
            }
            if (Pages.ContainsKey(pageNo))
            {
                return Pages[pageNo];
            }
            else
            {
                //不正常狀況, 不可能找不到此章節
                var newPage = new clsPageContent();
                // The new blank page is stored in Pages, so later calls for the same number return
                // this same object.
                newPage.Reset(pageNo);
                Pages.Add(pageNo, newPage);
                return newPage; //Ret an empty set.
            }
        }
        #endregion
    }
}
