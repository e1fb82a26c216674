/*
 * Pairs a command definition string with the enumUImode in which it is used; the constructor sets
 * both together, and both can be changed later.
 */
namespace BraraTec
{
    /// <summary>
    /// Features for Cmd / Query
    /// </summary>
    public class clsCommandStructure
    {
        #region One command definition
        public string Definition { get; set; } = string.Empty;
        #endregion


        #region User interface mode
        public enumUImode Mode { get; set; }
        #endregion

        #region Command constructor
        public clsCommandStructure(string def, enumUImode mode) 
        {
            this.Definition = def;
            this.Mode = mode;
        }
        #endregion
    }
}
