// Stand-in for the C++ runtime and STL (and the COM support classes _bstr_t and _variant_t): memory,
// std::wstring assignment, checked copies, exception_ptr and exit callbacks. Called members only.
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Container_base12 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Iterator_base12 { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Nil { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Zero_then_variadic_args_t { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct false_type { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _String_const_iterator { }
    /// <summary>std::wstring: 8-character buffer or heap pointer +0, size +16, capacity +20.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wstring { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct vector_UnknownElement { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _String_alloc { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Wrap_alloc_wchar_t { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Vector_alloc_UnknownElement { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Wrap_alloc_UnknownElement { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Vector_val_UnknownElement { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Compressed_pair_UnknownElement { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_UnknownElement { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct exception_ptr { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct vector_FileList { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Vector_alloc_FileList { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Wrap_alloc_FileList { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Compressed_pair_FileList { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _Vector_val_FileList { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_FileList { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct unique_ptr { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Unique_ptr_base { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct default_delete { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Compressed_pair_AdjustForRTL { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct mt { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct nb { }
}

namespace msclr.interop.details
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct char_buffer { }
}

/// <summary>A reference-counted BSTR: pointer to its Data_t (reference count +8).</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _bstr_t
{
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Data_t { }
}
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _variant_t { }

/// <summary>
/// An error that MFC, ATL, COM or Windows raises (AfxThrow…, AtlThrow, _com_issue_error,
/// RaiseException), carried as a .NET exception with its kind and code.
/// </summary>
internal sealed class NativeException : System.Exception
{
    internal readonly string Kind;
    internal readonly int Code;

    internal NativeException(string kind, int code) : base(kind + " " + code.ToString("X8"))
    {
        Kind = kind;
        Code = code;
    }
}

internal partial class Module1
{
    /// <summary>operator new: unmanaged memory, freed by delete.</summary>
    internal static unsafe void* @new(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    internal static unsafe void delete(void* pointer)
    {
        Marshal.FreeHGlobal((System.IntPtr)pointer);
    }

    internal static unsafe void delete(void* pointer, uint size)
    {
        delete(pointer);
    }

    /// <summary>Placement delete: the memory belongs to the caller.</summary>
    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    internal static unsafe void free(void* pointer)
    {
        delete(pointer);
    }

    /// <summary>operator new[].</summary>
    internal static unsafe void* NewArray(uint size)
    {
        return @new(size);
    }

    /// <summary>operator delete[].</summary>
    internal static unsafe void DeleteArray(sbyte* pointer)
    {
        delete(pointer);
    }

    /// <summary>
    /// std::_Allocate: count * size bytes, null for 0; a product past 32 bits is
    /// std::bad_array_new_length, raised as MFC's memory error.
    /// </summary>
    internal static unsafe void* StdAllocate(uint count, uint size, bool tryAlignedAllocation)
    {
        if (size != 0 && count > uint.MaxValue / size)
        {
            AfxThrowMemoryException();
        }
        return count * size == 0 ? null : @new(count * size);
    }

    /// <summary>std::_Deallocate of what StdAllocate returned.</summary>
    internal static unsafe void StdDeallocate(void* pointer, uint count, uint size)
    {
        delete(pointer, count * size);
    }

    /// <summary>std::_Uninitialized_move: move-constructs [first, last) at dest, returns its end.</summary>
    internal static unsafe HPCPlugin.FileList* StdUninitializedMove(HPCPlugin.FileList* first, HPCPlugin.FileList* last, HPCPlugin.FileList* dest, std._Wrap_alloc_FileList* alloc)
    {
        for (; first != last; first++, dest++)
        {
            ConstructFileListMove(dest, first);
        }
        return dest;
    }

    /// <summary>std::wstring's constructor: empty, size 0 at +16 and the inline buffer's capacity 7 at +20.</summary>
    internal static unsafe std.wstring* ConstructEmptyString(std.wstring* str)
    {
        *(char*)str = '\0';
        *(uint*)((byte*)str + 16) = 0u;
        *(uint*)((byte*)str + 20) = 7u;
        return str;
    }

    /// <summary>
    /// std::wstring::assign(text, count): in the buffer when count fits the capacity, else in a new
    /// heap buffer of capacity count | 7 (at least one and a half times the old one).
    /// </summary>
    internal static unsafe std.wstring* WstringAssign(std.wstring* str, char* text, uint count)
    {
        uint capacity = *(uint*)((byte*)str + 20);
        char* buffer = capacity > 7 ? *(char**)str : (char*)str;
        if (count > capacity)
        {
            uint grown = System.Math.Max(count | 7, capacity + capacity / 2);
            char* heap = (char*)StdAllocate(grown + 1, 2, true);
            System.Buffer.MemoryCopy(text, heap, (long)count * 2, (long)count * 2);
            if (capacity > 7)
            {
                StdDeallocate(buffer, capacity + 1, 2);
            }
            *(char**)str = buffer = heap;
            *(uint*)((byte*)str + 20) = grown;
        }
        else
        {
            System.Buffer.MemoryCopy(text, buffer, (long)count * 2, (long)count * 2);
        }
        buffer[count] = '\0';
        *(uint*)((byte*)str + 16) = count;
        return str;
    }

    /// <summary>
    /// std::wstring::assign(right, pos, count): count is clipped to the end of right; a pos past
    /// its size throws std::out_of_range.
    /// </summary>
    internal static unsafe std.wstring* WstringAssign(std.wstring* str, std.wstring* right, uint pos, uint count)
    {
        uint size = *(uint*)((byte*)right + 16);
        if (pos > size)
        {
            throw new NativeException("std::out_of_range", 0);
        }
        char* text = *(uint*)((byte*)right + 20) > 7 ? *(char**)right : (char*)right;
        return WstringAssign(str, text + pos, System.Math.Min(count, size - pos));
    }

    internal static unsafe std.wstring* WstringAssignRange(std.wstring* str, std.wstring* right, uint pos, uint count)
    {
        return WstringAssign(str, right, pos, count);
    }

    /// <summary>wmemcpy_s: memcpy_s of the counts in bytes (wrapping as the CRT's size_t does).</summary>
    internal static unsafe int wmemcpy_s(char* dst, uint dstCount, char* src, uint count)
    {
        return CrtMemcpyS(dst, dstCount * 2, src, count * 2);
    }

    /// <summary>
    /// memcpy_s: 0 when done or nothing to copy, 22 (EINVAL) for a null pointer, 34 (ERANGE) when
    /// bytes do not fit; the destination is zeroed when the source is null or too long.
    /// </summary>
    internal static unsafe int CrtMemcpyS(void* dst, uint dstBytes, void* src, uint bytes)
    {
        if (bytes == 0)
        {
            return 0;
        }
        if (dst == null)
        {
            return 22;
        }
        if (src == null || dstBytes < bytes)
        {
            for (uint i = 0; i < dstBytes; i++)
            {
                ((byte*)dst)[i] = 0;
            }
            return src == null ? 22 : 34;
        }
        System.Buffer.MemoryCopy(src, dst, dstBytes, bytes);
        return 0;
    }

    /// <summary>A vector's destructor: frees its storage and nulls first, last and end.</summary>
    internal static unsafe void VectorTidy(std.vector_UnknownElement* vector)
    {
        if (*(void**)vector != null)
        {
            delete(*(void**)vector);
            *(void**)vector = null;
            *(void**)((byte*)vector + 4) = null;
            *(void**)((byte*)vector + 8) = null;
        }
    }

    /// <summary>
    /// exception_ptr copy constructor: shares the object +0 and its reference count block +4 (an
    /// int count allocated with new; null for an empty exception_ptr).
    /// </summary>
    internal static unsafe void __ExceptionPtrCopy(void* dst, void* src)
    {
        *(ulong*)dst = *(ulong*)src;
        int* count = *(int**)((byte*)src + 4);
        if (count != null)
        {
            System.Threading.Interlocked.Increment(ref *count);
        }
    }

    /// <summary>exception_ptr destructor: the last reference frees the object and its count.</summary>
    internal static unsafe void __ExceptionPtrDestroy(void* pointer)
    {
        int* count = *(int**)((byte*)pointer + 4);
        if (count != null && System.Threading.Interlocked.Decrement(ref *count) == 0)
        {
            delete(*(void**)pointer);
            delete(count);
        }
    }

    /// <summary>_atexit_m: f runs when the process exits.</summary>
    internal static unsafe int _atexit_m(delegate*<void> f)
    {
        System.IntPtr function = (System.IntPtr)f;
        System.AppDomain.CurrentDomain.ProcessExit += (sender, e) => ((delegate*<void>)function)();
        return 0;
    }

    /// <summary>
    /// The exit thunk that RegisterReleaseManagedClassFactoriesAtExit registers: it destroys the module's static
    /// CAtlReleaseManagedClassFactories (ConstructCAtlReleaseManagedClassFactories), which holds nothing to release here.
    /// </summary>
    internal static void DestroyAtlReleaseManagedClassFactories()
    {
    }

    internal static void _com_issue_error(int hr)
    {
        throw new NativeException("_com_error", hr);
    }
}
