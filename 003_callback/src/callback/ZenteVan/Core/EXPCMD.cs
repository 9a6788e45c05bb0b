namespace callback.ZenteVan.Core
{
    using System;

    /// <summary>
    /// IExplorerCommand::GetFlags values (shobjidl_core.h). Only the values the library uses are
    /// listed.
    /// </summary>
    [Flags]
    public enum EXPCMDFLAGS
    {
        ECF_HASSUBCOMMANDS = 0x00000001,
        ECF_ISDROPDOWN = 0x00000080,
    }

    /// <summary>
    /// IExplorerCommand::GetState values (shobjidl_core.h). ECS_ENABLED is zero.
    /// </summary>
    [Flags]
    public enum EXPCMDSTATE
    {
        ECS_ENABLED = 0x00000000,
        ECS_DISABLED = 0x00000001,
        ECS_HIDDEN = 0x00000002,
    }
}
