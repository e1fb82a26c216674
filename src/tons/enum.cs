/*
 * Declares enumerations for color depth, dialog purpose and UI modes across two namespaces.
 */
namespace tons
{
    /// <summary>
    /// CM_None is -1 so the real modes keep the values 0 to 3.
    /// </summary>
    public enum enumColorMode{CM_None = -1, CM_BlackWhite = 0, CM_8Bit = 1, CM_16Bit = 2, CM_24Bit = 3}

}

namespace BraraTec
{
    public enum enumDialogMode{ enm_None, enm_Load, enm_Save }
    public enum enumUImode{emm_None, emm_Strings, emm_DrawObjectA, emm_DrawObjectB, emm_DrawObjectC, emm_SetColor, emm_SimpleCommand, emm_Range, emm_YesNo}
}
