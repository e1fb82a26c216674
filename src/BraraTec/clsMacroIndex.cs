/*
 * One row of the macro index table: its table Id, name, creation-day text and note. Each of the
 * three strings starts empty rather than null, and Id starts at 0.
 */
namespace BraraTec
{
    /// <summary>
    /// Database index row, stored in an EzTable.
    /// </summary>
    public class clsMacroIndex
    {
        #region EzTable ID
        public int Id { get; set; }
        #endregion

        #region Macro's name
        public string Name { get; set; }
        #endregion

        #region Document creation datetime string
        public string CreationDay { get; set; }
        #endregion

        #region Its remark.
        public string Note { get; set; }
        #endregion

        public clsMacroIndex()
        {
            this.Id = 0;
            this.Name = string.Empty;
            this.Note = string.Empty;
            CreationDay = string.Empty;
        }
    }
}
