// Stand-in for the capture host's plug-in SDK: the interface the host calls the plug-in through,
// the plug-in type tag, the host's file types and its file-list entry. Called members only.
using System.Runtime.InteropServices;

internal enum CHR_ENUM_FILE_TYPE { HR_FILE_LAST = 1 }

namespace HPCPlugin
{
    internal enum HPCPluginTypeTag { HPC_PLUGIN_DESTINATION = 1 }
    /// <summary>The plug-in interface: the table of the plug-in's methods +0.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CPluginAPI { }
    /// <summary>One file of the list: its path +0 and its name +24, each a std::wstring.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 48)] internal struct FileList { }
}

internal partial class Module1
{
    /// <summary>The slots of the table at +0 of a CPluginAPI: its own dfp and dfq, then the five that a plug-in overrides.</summary>
    internal const int ApiDfp = 0, ApiDfq = 1, ApiSetPluginId = 2, ApiGetPluginId = 3, ApiGetPluginNameFor = 4, ApiGetFileType = 5, ApiGetPackageInfo = 6;

    /// <summary>FileList copy constructor: both strings start empty and take the source's text.</summary>
    internal static unsafe HPCPlugin.FileList* ConstructFileListCopy(HPCPlugin.FileList* dst, HPCPlugin.FileList* src)
    {
        for (int offset = 0; offset < 48; offset += 24)
        {
            WstringAssign(ConstructEmptyString((std.wstring*)((byte*)dst + offset)), (std.wstring*)((byte*)src + offset), 0, uint.MaxValue);
        }
        return dst;
    }

    /// <summary>FileList move constructor: takes both strings as they are, src keeps two empty ones.</summary>
    internal static unsafe HPCPlugin.FileList* ConstructFileListMove(HPCPlugin.FileList* dst, HPCPlugin.FileList* src)
    {
        System.Buffer.MemoryCopy(src, dst, 48, 48);
        for (int offset = 0; offset < 48; offset += 24)
        {
            ConstructEmptyString((std.wstring*)((byte*)src + offset));
        }
        return dst;
    }

    /// <summary>FileList scalar deleting destructor: frees heap strings; bit 0 of flags frees the entry.</summary>
    internal static unsafe void DeleteFileList(HPCPlugin.FileList* entry, uint flags)
    {
        for (int offset = 0; offset < 48; offset += 24)
        {
            uint capacity = *(uint*)((byte*)entry + offset + 20);
            if (capacity > 7)
            {
                StdDeallocate(*(void**)((byte*)entry + offset), capacity + 1, 2);
            }
        }
        if ((flags & 1) != 0)
        {
            delete(entry, 48);
        }
    }
}
