namespace Sharp.UnusedReferences.Enums
{
    /// <summary>
    /// The insert mode that IVsStatusbar.SetInsMode takes as a VT_I4.
    /// </summary>
    enum UIE_TEXTINSMODE
    {
        UIE_TEXTINSMODE_INSERT = 0
    }

    /// <summary>
    /// Drawing style flags of ImageList_GetIcon.
    /// </summary>
    enum FStyle
    {
        ILD_NORMAL = 0
    }
}
