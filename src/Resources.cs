using System.Collections.Generic;

internal partial class Module1 {
    /// <summary>
    /// The id of the plug-in's display name in its string table.
    /// </summary>
    internal const uint IDS_PLUGIN_NAME = 101;

    /// <summary>
    /// The plug-in's string table: its own strings by id. FindResourceW and FindResourceExW build
    /// the Win32 string-table blocks from it.
    /// </summary>
    internal static readonly Dictionary<uint, string> StringTable = new Dictionary<uint, string> {
        { IDS_PLUGIN_NAME, "SharePoint 365" },
    };
}
