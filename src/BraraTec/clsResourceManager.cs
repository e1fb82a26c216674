using MultiLanguageByJson;

namespace BraraTec
{
    /// <summary>
    /// Resource manager of the dialogs. Their XAML binds to DataContext.rm.Lang.&lt;name&gt;.
    /// </summary>
    public class clsResourceManager
    {
        public clsLangTexts Lang { get; } = new clsLangTexts();
    }

    /// <summary>
    /// Dialog texts in the current culture, read when a dialog opens.
    /// </summary>
    public class clsLangTexts
    {
        public string DialogAskName_Title => MultiLingualService.Get("DialogAskName_Title");
        public string DialogAskName_Name => MultiLingualService.Get("DialogAskName_Name");
        public string DialogAskName_Notes => MultiLingualService.Get("DialogAskName_Notes");
        public string DialogAskName_Btn_OK => MultiLingualService.Get("DialogAskName_Btn_OK");
        public string DialogCommSet_Title => MultiLingualService.Get("DialogCommSet_Title");
        public string DialogCommSet_SelPort => MultiLingualService.Get("DialogCommSet_SelPort");
        public string DialogCommSet_PortSpeed => MultiLingualService.Get("DialogCommSet_PortSpeed");
        public string DialogCommSet_Btn_Rescan => MultiLingualService.Get("DialogCommSet_Btn_Rescan");
        public string DialogCommSet_Btn_Connect => MultiLingualService.Get("DialogCommSet_Btn_Connect");
    }
}
