// Stand-in for ATL: its strings and string manager, string resources, COM wrappers, critical
// sections and CImage's GDI+ start. Called members only.
using System.Runtime.InteropServices;

namespace ATL
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ATLSTRINGRESOURCEIMAGE { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAtlBaseModule { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CAtlReleaseManagedClassFactories { }
    /// <summary>The string manager: its interface +0, the nil string's data +4 (20 bytes).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CAtlStringMgr { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CAtlTransactionManager { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CComBSTR { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CComCriticalSection { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CComVariant { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CFileTimeSpan { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CHandle { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CImage
    {
        [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CDCCache { }
        [StructLayout(LayoutKind.Sequential, Size = 36)] internal struct CInitGDIPlus { }
    }
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CNilStringData { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CRegKey { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CStringData { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CWin32Heap { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct IAtlStringMgr { }
    [StructLayout(LayoutKind.Sequential, Size = 44)] internal struct _ATL_WIN_MODULE70 { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CStringT_MFC { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CSimpleStringT_MFC { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CStringT_ATL { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CSimpleStringT_ATL { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CSimpleArray { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_General { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_COM { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_QI { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Registrar { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Refcount { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Windowing { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Controls { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Hosting { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_DBClient { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_DBProvider { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Snapin { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_NotImpl { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Allocation { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Exception { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Time { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Cache { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Stencil { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_String { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Map { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Util { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Security { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_Sync { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CTraceCategoryEx_ISAPI { }
}

internal partial class Module1
{
    /// <summary>The CAtlStringMgr that CAtlStringMgrGetInstance makes once.</summary>
    private static System.IntPtr atlStringMgr;

    /// <summary>AtlThrow: an ATL error carrying its HRESULT.</summary>
    internal static void AtlThrowImpl(int hr)
    {
        throw new NativeException("CAtlException", hr);
    }

    /// <summary>
    /// The default string manager, made once: its interface +0 (no method table, the functions
    /// below act on it directly) and its nil string data +4.
    /// </summary>
    internal static unsafe ATL.IAtlStringMgr* CAtlStringMgrGetInstance()
    {
        if (atlStringMgr == System.IntPtr.Zero)
        {
            byte* manager = (byte*)Marshal.AllocHGlobal(sizeof(ATL.CAtlStringMgr));
            *(void**)manager = null;
            SetStringManager(ConstructNilStringData((ATL.CNilStringData*)(manager + 4)), (ATL.IAtlStringMgr*)manager);
            if (System.Threading.Interlocked.CompareExchange(ref atlStringMgr, (System.IntPtr)manager, System.IntPtr.Zero) != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal((System.IntPtr)manager);
            }
        }
        return (ATL.IAtlStringMgr*)atlStringMgr;
    }

    /// <summary>CSimpleStringT(IAtlStringMgr*): the manager's nil data, one more reference.</summary>
    internal static unsafe void ConstructCSimpleStringT(ATL.CSimpleStringT_ATL* str, ATL.IAtlStringMgr* manager)
    {
        ATL.CStringData* nil = (ATL.CStringData*)((byte*)manager + 4);
        System.Threading.Interlocked.Increment(ref *(int*)((byte*)nil + 12));
        AttachStringData(str, nil);
    }

    /// <summary>~CSimpleStringT: one reference less; the last frees the data.</summary>
    internal static unsafe void DestroyCSimpleStringT(ATL.CSimpleStringT_ATL* str)
    {
        ATL.CStringData* data = GetStringData(str);
        if (System.Threading.Interlocked.Decrement(ref *(int*)((byte*)data + 12)) <= 0)
        {
            Marshal.FreeHGlobal((System.IntPtr)data);
        }
    }

    /// <summary>
    /// The bytes of string data for length characters, as CAtlStringMgr sizes them: the header and
    /// the length plus the terminator rounded up to 8 characters (chars); past 32 bits, out of memory.
    /// </summary>
    private static unsafe uint StringDataBytes(int length, out int chars)
    {
        chars = AlignUp(length + 1, 8);
        uint bytes, total = 0;
        if (AtlMultiply(&bytes, (uint)chars, 2) < 0 || AtlAdd(&total, 16, bytes) < 0)
        {
            ThrowOutOfMemory();
        }
        return total;
    }

    /// <summary>
    /// CSimpleStringT::Fork: new data for length characters (allocated as CAtlStringMgr does: the
    /// length plus the terminator rounded up to 8), the old text and data length copied over, the
    /// shared data released.
    /// </summary>
    internal static unsafe void CSimpleStringTFork(ATL.CSimpleStringT_ATL* str, int length)
    {
        byte* old = (byte*)GetStringData(str);
        int oldLength = *(int*)(old + 4);
        if (length < 0)
        {
            ThrowOutOfMemory();
        }
        int chars;
        byte* data = (byte*)Marshal.AllocHGlobal((int)StringDataBytes(length, out chars));
        *(ATL.IAtlStringMgr**)data = *(ATL.IAtlStringMgr**)old;
        *(int*)(data + 4) = oldLength;
        *(int*)(data + 8) = chars - 1;
        *(int*)(data + 12) = 1;
        int copy = System.Math.Min(oldLength, length) + 1;
        CopyCharacters((char*)(data + 16), (uint)copy, (char*)(old + 16), copy);
        DestroyCSimpleStringT(str);
        AttachStringData(str, (ATL.CStringData*)data);
    }

    /// <summary>CSimpleStringT::Reallocate: the sole-owner data grown in place to length characters.</summary>
    internal static unsafe void CSimpleStringTReallocate(ATL.CSimpleStringT_ATL* str, int length)
    {
        byte* old = (byte*)GetStringData(str);
        if (*(int*)(old + 8) >= length || length <= 0)
        {
            ThrowOutOfMemory();
        }
        int chars;
        byte* data = (byte*)Marshal.ReAllocHGlobal((System.IntPtr)old, (System.IntPtr)(int)StringDataBytes(length, out chars));
        *(int*)(data + 8) = chars - 1;
        AttachStringData(str, (ATL.CStringData*)data);
    }

    /// <summary>CStringT::LoadString(instance, id): 0 when the instance has no such string.</summary>
    internal static unsafe int CStringTLoadString(ATL.CStringT_ATL* str, HINSTANCE__* instance, uint id)
    {
        ATL.ATLSTRINGRESOURCEIMAGE* image = GetStringResourceImage(instance, id);
        if (image == null)
        {
            return 0;
        }
        int length = *(ushort*)image;
        char* buffer = PrepareWrite((ATL.CSimpleStringT_ATL*)str, length);
        CopyCharacters(buffer, (uint)length, (char*)((byte*)image + 2), length);
        *(int*)((byte*)GetStringData((ATL.CSimpleStringT_ATL*)str) + 4) = length;
        buffer[length] = '\0';
        return 1;
    }

    /// <summary>AtlFindStringResourceInstance: the plug-in's module if it holds string id, else null.</summary>
    internal static unsafe HINSTANCE__* AtlFindStringResourceInstance(uint id, int language)
    {
        HINSTANCE__* instance = AfxGetInstanceHandle();
        return GetStringResourceImage(instance, id, (ushort)language) != null ? instance : null;
    }

    /// <summary>
    /// AtlGetStringResourceImage: block is a string-table block of 16 entries (a ushort length,
    /// then its characters); entry id & 15, or null when it is empty.
    /// </summary>
    internal static unsafe ATL.ATLSTRINGRESOURCEIMAGE* AtlGetStringResourceImage(HINSTANCE__* instance, HRSRC__* block, uint id)
    {
        ushort* entry = (ushort*)block;
        for (uint skip = id & 15; skip > 0; skip--)
        {
            entry += 1 + *entry;
        }
        return *entry == 0 ? null : (ATL.ATLSTRINGRESOURCEIMAGE*)entry;
    }

    /// <summary>CStringT::Compare: like wcscmp.</summary>
    internal static unsafe int CStringTCompare(ATL.CStringT_MFC* str, char* text)
    {
        char* chars = *(char**)str;
        while (*chars == *text && *chars != '\0')
        {
            chars++;
            text++;
        }
        return *chars - *text;
    }

    /// <summary>CSimpleStringT::GetString.</summary>
    internal static unsafe char* CSimpleStringTGetString(ATL.CSimpleStringT_MFC* str)
    {
        return *(char**)str;
    }

    /// <summary>CSimpleStringT::GetLength.</summary>
    internal static unsafe int CSimpleStringTGetLength(ATL.CSimpleStringT_MFC* str)
    {
        return *(int*)((byte*)GetStringData((ATL.CSimpleStringT_ATL*)str) + 4);
    }

    /// <summary>CStringT(): empty, on the default manager.</summary>
    internal static unsafe void ConstructCStringT(ATL.CStringT_MFC* str)
    {
        ConstructCSimpleStringT((ATL.CSimpleStringT_ATL*)str, CAtlStringMgrGetInstance());
    }

    internal static unsafe void DestroyCStringT(ATL.CStringT_MFC* str)
    {
        DestroyCSimpleStringT((ATL.CSimpleStringT_ATL*)str);
    }
}
