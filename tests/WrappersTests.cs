/*
 * Tests check the module's wrappers for critical sections, heaps, directories, BSTRs, variants,
 * handles, registry keys, archives and window layout. Most wrapper objects are built as raw memory
 * laid out by hand. Each test sets fields at fixed offsets, calls one wrapper, and reads the
 * fields back to see what was moved, copied, cleared or thrown.
 */
using System.Threading;
using Xunit;

public unsafe class WrappersTests
{
    [Fact]
    public void ACriticalSectionLetsOneThreadInAtATime()
    {
        CCriticalSection* section = (CCriticalSection*)Module1.@new(32u);
        Assert.Equal(0, Module1.CCriticalSectionInit(section));
        // The main thread now holds the section, so the other thread blocks in a wait with timeout
        // uint.MaxValue.
        Assert.Equal(1, Module1.CCriticalSectionLock(section));
        int entered = 0;
        Thread other = new Thread(() => { Module1.CCriticalSectionLock(section, uint.MaxValue); entered = 1; Module1.CCriticalSectionUnlock(section); });
        other.Start();
        Assert.False(other.Join(100));
        Assert.Equal(0, entered);
        // A CSingleLock laid out as the section pointer, a second field of 0 and an acquired flag
        // of 1; destroying it releases the section the main thread took and clears the flag.
        int* singleLock = stackalloc int[3] { (int)section, 0, 1 };
        Module1.DestroyCSingleLock((CSingleLock*)singleLock);
        Assert.Equal(0, singleLock[2]);
        Assert.True(other.Join(2000));
        Assert.Equal(1, entered);
    }

    [Fact]
    public void HeapsAndDirectories()
    {
        ATL.CWin32Heap* heap = stackalloc ATL.CWin32Heap[1];
        void* block = Module1.HeapAllocate(heap, 40u);
        Assert.Equal(40u, Module1.HeapGetSize(heap, block));
        Module1.HeapRelease(heap, block);
        Module1.HeapRelease(heap, null);
        // After the release, and after a null release that raises nothing, the freed block's size
        // reads uint.MaxValue.
        Assert.Equal(uint.MaxValue, Module1.HeapGetSize(heap, block));

        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "plugin-" + System.Guid.NewGuid().ToString("N"));
        fixed (char* name = path)
        {
            Assert.Equal(1, Module1.CreateDirectory(name, null));
            Assert.True(System.IO.Directory.Exists(path));
            // Creating the same path a second time fails with last error 183.
            Assert.Equal(0, Module1.CreateDirectory(name, null));
            Assert.Equal(183u, Module1.GetLastError());
        }
        fixed (char* name = path + "/sub/")
        {
            // A nested path with a trailing separator is created as well.
            Assert.Equal(1, Module1.CreateDirectory(name, null));
        }
        System.IO.Directory.Delete(path, true);
    }

    [Fact]
    public void StringsAndVariantsAreCopiedOrRaiseTheirError()
    {
        byte* bytes = stackalloc byte[5] { 65, 0, 0, 66, 67 };
        // The five bytes include embedded zeros, and the copy keeps all five, so its length
        // follows the stored byte count rather than a terminator.
        char* text = Module1.SysAllocStringByteLen(bytes, 5u);
        char* copy = null;
        Module1.ConstructCComBSTRCopy((ATL.CComBSTR*)&copy, (ATL.CComBSTR*)&text);
        Assert.Equal(5u, Module1.SysStringByteLen(copy));
        Assert.Equal(new byte[] { 65, 0, 0, 66, 67 }, new[] { ((byte*)copy)[0], ((byte*)copy)[1], ((byte*)copy)[2], ((byte*)copy)[3], ((byte*)copy)[4] });
        char* none = null;
        // Copying a null BSTR gives null.
        Assert.True(Module1.CComBSTRCopy((ATL.CComBSTR*)&none) == null);
        Assert.True(Module1.CComBSTRIsNull((ATL.CComBSTR*)&none));

        // The variant is 16 bytes, with type 3 in the first word and 1234 at +8.
        long* source = stackalloc long[2] { 3, 1234 };
        long* destination = stackalloc long[2];
        Module1.ConstructCComVariantCopy((ATL.CComVariant*)destination, (ATL.CComVariant*)source);
        Assert.Equal(new long[] { 3, 1234 }, new[] { destination[0], destination[1] });
        source[0] = 0x7F;
        // Type 0x7F makes the copy throw; before throwing, it writes type 10 and the code at +8
        // into the destination.
        NativeException error = Assert.Throws<NativeException>(() => Module1.ConstructCComVariantCopy((ATL.CComVariant*)destination, (ATL.CComVariant*)source));
        Assert.Equal(("CAtlException", -2147352568), (error.Kind, error.Code));
        Assert.Equal(10, *(ushort*)destination);
        Assert.Equal(-2147352568, ((int*)destination)[2]);
        // The _variant_t copy raises the same code as a _com_error.
        error = Assert.Throws<NativeException>(() => Module1.ConstructVariantCopy((_variant_t*)destination, (_variant_t*)source));
        Assert.Equal(("_com_error", -2147352568), (error.Kind, error.Code));
    }

    [Fact]
    public void AMovedHandleHasOneOwner()
    {
        void** handles = stackalloc void*[2] { (void*)0x1234, null };
        // Copy construction moves: the source is nulled and the new handle owns the value, which
        // Detach then hands back, leaving null.
        Module1.ConstructCHandleCopy((ATL.CHandle*)(handles + 1), (ATL.CHandle*)handles);
        Assert.True(handles[0] == null && handles[1] == (void*)0x1234);
        Assert.True(Module1.CHandleDetach((ATL.CHandle*)(handles + 1)) == (void*)0x1234);
        Assert.True(handles[1] == null);

        int* keys = stackalloc int[6] { unchecked((int)0x80000001), 0x20019, 77, 0, 0, 0 };
        // All three ints of the registry key move to the new object, and the source is zeroed.
        Module1.ConstructCRegKeyCopy((ATL.CRegKey*)(keys + 3), (ATL.CRegKey*)keys);
        Assert.Equal(new[] { 0, 0, 0, unchecked((int)0x80000001), 0x20019, 77 }, new[] { keys[0], keys[1], keys[2], keys[3], keys[4], keys[5] });
        Assert.True(Module1.CRegKeyDetach((ATL.CRegKey*)(keys + 3)) == (HKEY__*)0x80000001);
        Assert.Equal(0, keys[3]);
    }

    [Fact]
    public void AnArchiveReadThatComesUpShortThrows()
    {
        byte* data = stackalloc byte[4] { 1, 2, 3, 4 };
        // The archive reads its current pointer at +28 and its end at +32.
        byte* archive = stackalloc byte[64];
        *(byte**)(archive + 28) = data;
        *(byte**)(archive + 32) = data + 4;
        int* value = stackalloc int[1];
        // Reading 3 bytes gives 0x030201 little-endian and advances the pointer, so one byte
        // remains and the 4-byte read throws code 3.
        Module1.EnsureRead((CArchive*)archive, value, 3u);
        Assert.Equal(0x030201, *value & 0xFFFFFF);
        NativeException error = Assert.Throws<NativeException>(() => Module1.EnsureRead((CArchive*)archive, value, 4u));
        Assert.Equal(("CArchiveException", 3), (error.Kind, error.Code));
    }

    [Fact]
    public void WindowsAreRightToLeftOnlyWithTheLayoutStyle()
    {
        // Only ex-style 0x400000 makes a window right-to-left, and a handle that names no window
        // reports false.
        Assert.False(Module1.IsWindowRTL(Module1.CreateWindowExW(0, "Static", 0, 10, 10, null, 0)));
        Assert.True(Module1.IsWindowRTL(Module1.CreateWindowExW(0x400000, "Static", 0, 10, 10, null, 0)));
        Assert.False(Module1.IsWindowRTL((HWND__*)0x7FFF0));
    }
}
