/*
 * Holds one entry of an error report: the page number, the command text that failed and any
 * exception caught. The parameterless constructor gives page 0, an empty command and no exception.
 */
namespace BraraTec
{
    public class clsErrorReport
    {

        #region page number.
        public int PageNo { get; set; }
        #endregion

        /// <summary>
        /// E指令出錯時回報的字串, 如果有多個指令出錯,則加在後面
        /// </summary>
        #region command string.
        public string Command { get; set; }
        #endregion

        /// <summary>
        /// 記錄中出現的exception
        /// </summary>
        #region exception.
        public System.Exception Ex { get; set; }
        #endregion

        public clsErrorReport()
        {
            PageNo = 0;
            Command = string.Empty;
            Ex = null;
        }
        public clsErrorReport(int pn, string cmd, System.Exception ex)
        {
            PageNo = pn;
            Command = cmd;
            Ex = ex;
        }
    }
}
