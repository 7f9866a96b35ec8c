/*
 * Defines an int-backed choice between two application kinds, 0 and 1.
 */
namespace JalvoLio
{
    public enum __MIDL___MIDL_itf_DockingEngine_0258_0001 : int
    {
        BOX_APPLICATION = 0,
        SDK_APPLICATION = 1,
    }
}
