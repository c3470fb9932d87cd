/*
 * Tests drive the module's std::vector, std::wstring and CString routines through raw pointers and
 * read their layouts at fixed byte offsets. A wstring is 24 bytes, with its length at +16 and its
 * capacity at +20; its text sits inline while the capacity is 7 and behind the pointer at +0
 * otherwise. A FileList entry is two such strings, the path at +0 and the name at +24. Push copies
 * the vector's reallocation by calling the module's growth, allocate, move and tidy steps in that
 * order, and ListOf builds lists with it. The CString helpers read the header that GetStringData
 * returns, using ints [1], [2] and [3] as length, allocated length and reference count.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using HPCPlugin;
using Xunit;

/// <summary>The file list (a std::vector of FileList) and the strings (std::wstring, CString).</summary>
public unsafe class FileListAndStringTests
{
    /// <summary>Longer than std::wstring's 7-character buffer, so it lives on the heap.</summary>
    private const string LongPath = @"C:\Scans\2024\invoice-0001.pdf";

    /// <summary>An empty std::wstring (inline buffer, capacity 7) assigned text.</summary>
    private static std.wstring* Init(std.wstring* str, string text)
    {
        // Constructing first leaves the buffer inline with capacity 7; AssignString then moves to
        // the heap only when the text needs more room.
        Module1.ConstructEmptyString(str);
        fixed (char* chars = text)
        {
            Module1.AssignString(str, chars);
        }
        return str;
    }

    /// <summary>
    /// 24 bytes is the whole wstring, and AllocHGlobal does not zero it, which is why Init
    /// constructs before it assigns.
    /// </summary>
    private static std.wstring* WString(string text) => Init((std.wstring*)Marshal.AllocHGlobal(24), text);

    private static uint Capacity(std.wstring* str) => *(uint*)((byte*)str + 20);

    private static string Text(std.wstring* str) => PluginTests.Text(str);

    private static FileList* Entry(string path, string name)
    {
        FileList* entry = (FileList*)Marshal.AllocHGlobal(48);
        Init((std.wstring*)entry, path);
        Init((std.wstring*)((byte*)entry + 24), name);
        return entry;
    }

    private static string Name(FileList* entry) => Text((std.wstring*)((byte*)entry + 24));

    /// <summary>emplace_back as std::vector does it: a full list moves to storage grown by half.</summary>
    private static void Push(std.vector_FileList* list, FileList* source)
    {
        // The vector is three pointers: the first element, one past the last element, and the end
        // of storage.
        FileList** first = (FileList**)list, last = first + 1, end = first + 2;
        if (Module1.UnusedCapacity(list) == 0)
        {
            // Asks for room for one more; for example, a full list of 4 grows to 4 + 4 / 2 = 6.
            uint capacity = Module1.CalculateGrowth(list, Module1.FileListCount(list) + 1);
            FileList* storage = Module1.Allocate(null, capacity);
            // The elements move before Tidy because Tidy frees the old storage and nulls all three
            // pointers, as the Tidy test shows; *first and *last are read here while they are
            // still valid.
            FileList* moved = Module1.UninitializedMove(list, *first, *last, storage);
            Module1.FileListTidy(list);
            *first = storage;
            *last = moved;
            *end = storage + capacity;
        }
        // The element is built in place at the old end before the end advances, so Count includes
        // it only once it is constructed.
        Module1.ConstructElement(null, *last, source);
        (*last)++;
    }

    private static std.vector_FileList* ListOf(int count)
    {
        std.vector_FileList* list = Module1.FileListConstruct((std.vector_FileList*)Marshal.AllocHGlobal(12));
        for (int i = 0; i < count; i++)
        {
            // Each path is longer than 7 characters and lives on the heap, so growth has to move
            // heap pointers correctly.
            Push(list, Entry(LongPath + i, "scan" + i));
        }
        return list;
    }

    private static ATL.CStringT_ATL* CString() => Module1.ConstructString((ATL.CStringT_ATL*)Marshal.AllocHGlobal(4));

    /// <summary>
    /// The CString is cast to its base type to reach the header, and the header is then read as an
    /// int array.
    /// </summary>
    private static int* Header(ATL.CStringT_ATL* str) => (int*)Module1.GetStringData((ATL.CSimpleStringT_ATL*)str);

    private static bool Is(ATL.CStringT_ATL* str, string text)
    {
        fixed (char* chars = text)
        {
            // The ATL pointer is reinterpreted as the MFC string type for the comparison.
            return Module1.StringEquals((ATL.CStringT_MFC*)str, chars);
        }
    }

    [Fact]
    public void FileListGrowsByHalfAndKeepsItsEntriesIndexed()
    {
        std.vector_FileList* list = ListOf(5);

        // Capacities 1, 2, 3, 4, then 4 + 2.
        Assert.Equal(5u, Module1.FileListCount(list));
        Assert.Equal(6u, Module1.FileListCapacity(list));
        Assert.Equal(1u, Module1.UnusedCapacity(list));
        Assert.Equal(LongPath + "0", Text((std.wstring*)Module1.FileListAt(list, 0)));
        Assert.Equal("scan3", Name(Module1.FileListAt(list, 3)));
        Module1.FileListDestroy(list);
    }

    [Fact]
    public void FileListClearKeepsTheStorageAndTidyFreesIt()
    {
        std.vector_FileList* list = ListOf(3);

        // Clear destroys the elements but keeps the three-slot storage.
        Module1.FileListClear(list);
        Assert.Equal(0u, Module1.FileListCount(list));
        Assert.Equal(3u, Module1.FileListCapacity(list));

        Module1.FileListTidy(list);
        // After Tidy the first, last and end pointers are all null.
        Assert.True(*(IntPtr*)list == IntPtr.Zero && ((IntPtr*)list)[1] == IntPtr.Zero && ((IntPtr*)list)[2] == IntPtr.Zero);
    }

    [Fact]
    public void AssignStringKeepsShortTextInlineAndMovesLongTextToTheHeap()
    {
        std.wstring* str = WString("short");
        // Short text fits the inline buffer, so the capacity stays at 7.
        Assert.Equal(7u, Capacity(str));
        Assert.Equal("short", Text(str));

        fixed (char* chars = LongPath)
        {
            Module1.AssignString(str, chars);
        }
        // Only a lower bound is checked, because the exact growth is left to AssignString.
        Assert.True(Capacity(str) >= (uint)LongPath.Length);
        Assert.Equal(LongPath, Text(str));
    }

    [Fact]
    public void CopyAssignStringCopiesIntoItsOwnBuffer()
    {
        std.wstring* source = WString(LongPath), copy = WString("old");

        Module1.CopyAssignString(copy, source);
        Assert.Equal(LongPath, Text(copy));
        // Comparing the pointer fields shows the copy got its own heap block instead of sharing
        // the source's.
        Assert.NotEqual(*(IntPtr*)source, *(IntPtr*)copy);

        // This call passes another wstring instead of characters, and the copy ends with its three
        // characters.
        Module1.AssignString(copy, WString("abc"));
        Assert.Equal("abc", Text(copy));
    }

    [Fact]
    public void LoadStringReadsThePluginNameFromTheStringTable()
    {
        ATL.CStringT_ATL* str = CString();

        // LoadString returns 1 when the id is found; the name is 14 characters long, so the
        // shorter prefix does not match.
        Assert.Equal(1, Module1.LoadString(str, Module1.IDS_PLUGIN_NAME));
        Assert.True(Is(str, "SharePoint 365"));
        Assert.False(Is(str, "SharePoint"));
        Assert.Equal(14, Header(str)[1]);
    }

    [Fact]
    public void GetBufferGrowsASoleOwnersBufferByHalf()
    {
        ATL.CStringT_ATL* str = CString();
        Module1.LoadString(str, Module1.IDS_PLUGIN_NAME);
        // Loading 14 characters reserves 15 slots.
        Assert.Equal(15, Header(str)[2]);

        // 15 + 15 / 2 = 22 characters, allocated in blocks of 8 with the terminator: 23.
        Module1.GetBuffer((ATL.CSimpleStringT_ATL*)str, 20);
        // The request of 20 is below the 22 that growth by half gives, so the larger size is used;
        // the reference count stays 1 because the string had one owner.
        Assert.Equal(23, Header(str)[2]);
        Assert.Equal(1, Header(str)[3]);
        Assert.True(Is(str, "SharePoint 365"));
    }

    [Fact]
    public void PrepareWriteForksASharedBuffer()
    {
        ATL.CStringT_ATL* str = CString();
        Module1.LoadString(str, Module1.IDS_PLUGIN_NAME);
        ATL.CStringT_ATL* shared = (ATL.CStringT_ATL*)Marshal.AllocHGlobal(4);
        *(IntPtr*)shared = *(IntPtr*)str;
        // Copying the data pointer and raising the reference count to 2 makes both strings share
        // one buffer.
        Interlocked.Increment(ref Header(str)[3]);

        // With two owners, PrepareWrite gives shared its own copy and drops one reference from the
        // old buffer, so each count ends at 1 and the write of 's' changes only shared.
        char* text = Module1.PrepareWrite((ATL.CSimpleStringT_ATL*)shared, 14);
        text[0] = 's';

        Assert.Equal(1, Header(str)[3]);
        Assert.Equal(1, Header(shared)[3]);
        Assert.True(Is(str, "SharePoint 365"));
        Assert.True(Is(shared, "sharePoint 365"));
    }

    [Fact]
    public void ACopyThatWouldOverflowThrowsTheInvalidArgumentError()
    {
        char* destination = stackalloc char[4];
        destination[0] = 'x';
        char* source = (char*)Marshal.StringToHGlobalUni("too long");

        // Copying 8 characters into a 4-character buffer throws, and the destination's first
        // character is zeroed before the throw.
        NativeException error = Assert.Throws<NativeException>(() => Module1.CheckedWmemcpy(destination, 4, source, 8));
        Assert.Equal("CInvalidArgException", error.Kind);
        Assert.Equal('\0', destination[0]);
    }

    [Fact]
    public void LoadStringOfAnIdNoModuleHoldsReturnsZero()
    {
        ATL.CStringT_ATL* str = CString();

        // An unknown id returns 0 and leaves the string empty.
        Assert.Equal(0, Module1.LoadString(str, 999));
        Assert.True(Is(str, ""));
    }

    [Fact]
    public void PrepareWriteOfANegativeLengthThrows()
    {
        ATL.CStringT_ATL* str = CString();

        // A negative length throws a CAtlException that carries the code checked next.
        NativeException error = Assert.Throws<NativeException>(() => { Module1.PrepareWrite((ATL.CSimpleStringT_ATL*)str, -1); });
        Assert.Equal("CAtlException", error.Kind);
        Assert.Equal(-2147024809, error.Code);
    }
}
