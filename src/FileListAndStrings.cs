/*
 * Gives thin pointer-level helpers that read and write fixed byte offsets inside native objects:
 * GDI+ pen, brush, graphics, image, color and rect wrappers; a vector of 48-byte FileList entries;
 * ATL/MFC string buffers and string-table lookup; checked 32-bit arithmetic; and a few plugin and
 * dialog fields. The GDI+ wrappers keep a native pointer and a last-error status side by side. The
 * FileList vector keeps its first, last and end pointers at offsets 0, 4 and 8, and its counts
 * come from dividing byte spans by 48. String writes go through PrepareWrite, which calls
 * GrowBuffer when the buffer is shared or too small, so a writable pointer is handed out only
 * after that check. FileList slots are filled through ConstructFileListCopy or
 * ConstructFileListMove and emptied through DeleteFileList; their storage comes from StdAllocate
 * and goes back through StdDeallocate.
 */
using System.Runtime.InteropServices;

internal partial class Module1 {
    /// <summary>
    /// Size in bytes of one HPCPlugin.FileList slot; every pointer step and every count in the
    /// vector helpers below multiplies or divides by it.
    /// </summary>
    private const int FileListEntrySize = 48;
    /// <summary>
    /// Largest element count whose byte size still fits in 32 bits: 89478485 × 48 = 4,294,967,280,
    /// and one more element would pass 4,294,967,295. CalculateGrowth and the max-size helpers use
    /// it as the ceiling.
    /// </summary>
    private const uint MaxFileListCount = 89478485u;
    /// <summary>
    /// Returned by the checked-arithmetic helpers when a result would not fit; on that path they
    /// leave *result unwritten.
    /// </summary>
    private const int ArithmeticOverflowResult = -2147024362;

    /// <summary>
    /// The pen wrapper keeps its native GpPen pointer at offset 0 and its status at offset 4, and
    /// the native brush is read from offset 4 of the brush wrapper. The native pointer is nulled
    /// before GdipCreatePen2 writes its out-parameter there. The call's status is stored as it is,
    /// Ok included, unlike the Set*Status helpers, which write only failures.
    /// </summary>
    internal static unsafe Gdiplus.Pen* ConstructPen(Gdiplus.Pen* pen, Gdiplus.Brush* brush, float width) {
        *(Gdiplus.GpPen**)pen = null;
        *(Gdiplus.Status*)((byte*)pen + 4) = GdipCreatePen2(*(Gdiplus.GpBrush**)((byte*)brush + 4), width, Gdiplus.Unit.UnitWorld, (Gdiplus.GpPen**)pen);
        return pen;
    }

    /// <summary>
    /// Records a failing status in the graphics wrapper's status slot at offset 4 and passes it
    /// back; an Ok status leaves the slot unchanged, so an earlier failure stays recorded.
    /// </summary>
    internal static unsafe Gdiplus.Status SetGraphicsStatus(Gdiplus.Graphics* graphics, Gdiplus.Status status) {
        if (status != Gdiplus.Status.Ok) {
            *(Gdiplus.Status*)((byte*)graphics + 4) = status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }

    /// <summary>
    /// Same error handling as SetGraphicsStatus, done inline: the native graphics pointer is read
    /// from offset 0, and the native brush from offset 4 of the brush wrapper.
    /// </summary>
    internal static unsafe Gdiplus.Status FillRectangle(Gdiplus.Graphics* graphics, Gdiplus.Brush* brush, int x, int y, int width, int height) {
        Gdiplus.Status status = GdipFillRectangleI(*(Gdiplus.GpGraphics**)graphics, *(Gdiplus.GpBrush**)((byte*)brush + 4), x, y, width, height);
        if (status != Gdiplus.Status.Ok) {
            *(Gdiplus.Status*)((byte*)graphics + 4) = status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }

    internal static unsafe Gdiplus.Status FillRectangle(Gdiplus.Graphics* graphics, Gdiplus.Brush* brush, Gdiplus.Rect* rect) {
        // The Rect layout is x, y, width and height at offsets 0, 4, 8 and 12, matching
        // ConstructRect; the values go to the same native call as in the integer overload.
        int height = *(int*)((byte*)rect + 12);
        int width = *(int*)((byte*)rect + 8);
        int y = *(int*)((byte*)rect + 4);
        int x = *(int*)rect;
        Gdiplus.Status status = GdipFillRectangleI(*(Gdiplus.GpGraphics**)graphics, *(Gdiplus.GpBrush**)((byte*)brush + 4), x, y, width, height);
        if (status != Gdiplus.Status.Ok) {
            *(Gdiplus.Status*)((byte*)graphics + 4) = status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }

    /// <summary>
    /// Packs the four bytes with alpha highest and blue lowest; for example, alpha 255, red 1,
    /// green 2 and blue 3 give 0xFF010203.
    /// </summary>
    internal static uint MakeArgb(byte alpha, byte red, byte green, byte blue) {
        return (((uint)alpha << 8 | red) << 8 | green) << 8 | blue;
    }

    /// <summary>
    /// Same packing as MakeArgb, but computed as an int and stored into the color's first four
    /// bytes. With alpha 128 or more the int is negative, yet the stored bits equal MakeArgb's
    /// result, and GetColorValue reads them back unsigned.
    /// </summary>
    internal static unsafe Gdiplus.Color* ConstructColor(Gdiplus.Color* color, byte alpha, byte red, byte green, byte blue) {
        *(int*)color = ((alpha << 8 | red) << 8 | green) << 8 | blue;
        return color;
    }

    /// <summary>
    /// Brush wrappers keep their status at offset 8, after the native pointer at offset 4; as with
    /// SetGraphicsStatus, only a failing status is written.
    /// </summary>
    internal static unsafe Gdiplus.Status SetBrushStatus(Gdiplus.Brush* brush, Gdiplus.Status status) {
        if (status != Gdiplus.Status.Ok) {
            *(Gdiplus.Status*)((byte*)brush + 8) = status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }

    internal static unsafe uint GetColorValue(Gdiplus.Color* color) {
        return *(uint*)color;
    }

    /// <summary>
    /// Writes offset 4, the same slot that FillRectangle and ConstructPen read the native brush
    /// from.
    /// </summary>
    internal static unsafe void SetNativeBrush(Gdiplus.Brush* brush, Gdiplus.GpBrush* nativeBrush) {
        *(Gdiplus.GpBrush**)((byte*)brush + 4) = nativeBrush;
    }

    /// <summary>
    /// Fills the layout that the Rect overload of FillRectangle reads back.
    /// </summary>
    internal static unsafe Gdiplus.Rect* ConstructRect(Gdiplus.Rect* rect, int x, int y, int width, int height) {
        *(int*)rect = x;
        *(int*)((byte*)rect + 4) = y;
        *(int*)((byte*)rect + 8) = width;
        *(int*)((byte*)rect + 12) = height;
        return rect;
    }

    /// <summary>
    /// Deletes the native graphics object but leaves the pointer stored in the wrapper as it was.
    /// </summary>
    internal static unsafe void DestroyGraphics(Gdiplus.Graphics* graphics) {
        GdipDeleteGraphics(*(Gdiplus.GpGraphics**)graphics);
    }

    internal static unsafe void SetNativeGraphics(Gdiplus.Graphics* graphics, Gdiplus.GpGraphics* nativeGraphics) {
        *(Gdiplus.GpGraphics**)graphics = nativeGraphics;
    }

    internal static unsafe void DoDataExchange(CWnd* window, CDataExchange* pDX) {
    }

    /// <summary>
    /// Always returns 0 and does nothing else.
    /// </summary>
    internal static int _AfxInitManaged() {
        return 0;
    }

    /// <summary>
    /// GdiplusNew and GdiplusDelete pair GdipAlloc with GdipFree; GdiplusDeleteArray releases
    /// through the same GdipFree, so single blocks and arrays share one allocator.
    /// </summary>
    internal static unsafe void GdiplusDelete(void* pointer) {
        GdipFree(pointer);
    }

    /// <summary>
    /// Image wrappers, like brushes, keep their status at offset 8, and only failures are written.
    /// </summary>
    internal static unsafe Gdiplus.Status SetImageStatus(Gdiplus.Image* image, Gdiplus.Status status) {
        if (status != Gdiplus.Status.Ok) {
            *(Gdiplus.Status*)((byte*)image + 8) = status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }

    internal static unsafe void* GdiplusNew(uint size) {
        return GdipAlloc(size);
    }

    internal static unsafe void GdiplusDeleteArray(void* pointer) {
        GdipFree(pointer);
    }

    /// <summary>
    /// Frees with the one-argument delete, unlike the two-argument delete that the construct
    /// helpers call on failure.
    /// </summary>
    internal static unsafe void FreeObject(void* pointer) {
        delete(pointer);
    }

    /// <summary>
    /// Zeroes both 4-byte coordinates, so a new point starts at (0, 0).
    /// </summary>
    internal static unsafe CPoint* ConstructPoint(CPoint* point) {
        *(int*)point = 0;
        *(int*)((byte*)point + 4) = 0;
        return point;
    }

    /// <summary>
    /// Stores left, top, right and bottom at offsets 0 to 12; unlike ConstructRect, the last two
    /// fields are edges, not width and height.
    /// </summary>
    internal static unsafe CRect* ConstructCRect(CRect* rect, int left, int top, int right, int bottom) {
        *(int*)rect = left;
        *(int*)((byte*)rect + 4) = top;
        *(int*)((byte*)rect + 8) = right;
        *(int*)((byte*)rect + 12) = bottom;
        return rect;
    }

    /// <summary>
    /// Stores the language id in the dialog at offset 168.
    /// </summary>
    internal static unsafe void SetDialogLanguage(CHPCSharePoint365Dlg* dialog, uint langId) {
        *(uint*)((byte*)dialog + 168) = langId;
    }

    /// <summary>
    /// The id is a 16-bit field at offset 4, the same one GetPluginId reads.
    /// </summary>
    internal static unsafe void SetPluginId(HPCPlugin.CHPCSharePoint365* plugin, ushort id) {
        *(ushort*)((byte*)plugin + 4) = id;
    }

    internal static unsafe ushort GetPluginId(HPCPlugin.CHPCSharePoint365* plugin) {
        return *(ushort*)((byte*)plugin + 4);
    }

    /// <summary>
    /// Writes HR_FILE_LAST into the plugin field at offset 20 before returning it, so after a call
    /// the stored type and the returned type agree.
    /// </summary>
    internal static unsafe CHR_ENUM_FILE_TYPE GetFileType(HPCPlugin.CHPCSharePoint365* plugin) {
        // Cheat to not display type
        *(CHR_ENUM_FILE_TYPE*)((byte*)plugin + 20) = CHR_ENUM_FILE_TYPE.HR_FILE_LAST;
        return CHR_ENUM_FILE_TYPE.HR_FILE_LAST;
    }

    /// <summary>
    /// The plugin argument is not read; the name comes from GetPluginName alone.
    /// </summary>
    internal static unsafe char* GetPluginNameFor(HPCPlugin.CHPCSharePoint365* plugin) {
        return GetPluginName();
    }

    /// <summary>
    /// Copies four strings out of the plugin, stored 24 bytes apart starting at offset 176, and the
    /// flag at offset 272. CopyAssignString skips the copy when a destination is the very string it
    /// would read from.
    /// </summary>
    internal static unsafe void GetPackageInfo(HPCPlugin.CHPCSharePoint365* plugin, std.wstring* strUrl, std.wstring* strUsername, std.wstring* strPassword, std.wstring* strDestination, bool* bRememberSettings) {
        CopyAssignString(strUrl, (std.wstring*)((byte*)plugin + 176));
        CopyAssignString(strUsername, (std.wstring*)((byte*)plugin + 200));
        CopyAssignString(strPassword, (std.wstring*)((byte*)plugin + 224));
        CopyAssignString(strDestination, (std.wstring*)((byte*)plugin + 248));
        *bRememberSettings = *(bool*)((byte*)plugin + 272);
    }

    /// <summary>
    /// Ignores the response type and stores the response code in the global g_TimerPos, overwriting
    /// any earlier value; it always returns 1.
    /// </summary>
    internal static int SharePointCallback(uint nResponseType, uint nResponseCode) {
        g_TimerPos = (int)nResponseCode;
        return 1;
    }

    /// <summary>
    /// Hands the buffer to the caller and nulls the slot, so a later CharBufferDestroy no longer
    /// reaches the released block; the caller owns it from then on.
    /// </summary>
    internal static unsafe sbyte* CharBufferRelease(msclr.interop.details.char_buffer* buffer) {
        sbyte* result = *(sbyte**)buffer;
        *(sbyte**)buffer = null;
        return result;
    }

    /// <summary>
    /// Unlike CharBufferRelease, this leaves the buffer owned by the char_buffer.
    /// </summary>
    internal static unsafe sbyte* CharBufferGet(msclr.interop.details.char_buffer* buffer) {
        return *(sbyte**)buffer;
    }

    internal static unsafe void CharBufferDestroy(msclr.interop.details.char_buffer* buffer) {
        DeleteArray(*(sbyte**)buffer);
    }

    /// <summary>
    /// Allocates size bytes through NewArray and stores the pointer in the first slot, which Get,
    /// Release and Destroy read.
    /// </summary>
    internal static unsafe msclr.interop.details.char_buffer* CharBufferConstruct(msclr.interop.details.char_buffer* buffer, uint size) {
        *(sbyte**)buffer = (sbyte*)NewArray(size);
        return buffer;
    }

    /// <summary>
    /// Destroys each element from first up to last in 48-byte steps, then sets last back to first.
    /// The block and the end pointer at offset 8 stay, so the capacity is kept for later inserts.
    /// </summary>
    internal static unsafe void FileListClear(std.vector_FileList* list) {
        HPCPlugin.FileList* last = *(HPCPlugin.FileList**)((byte*)list + 4);
        HPCPlugin.FileList* current = *(HPCPlugin.FileList**)list;
        while (current != last) {
            DeleteFileList(current, 0u);
            current = (HPCPlugin.FileList*)((byte*)current + FileListEntrySize);
        }
        *(HPCPlugin.FileList**)((byte*)list + 4) = *(HPCPlugin.FileList**)list;
    }

    /// <summary>
    /// The caller must keep position below FileListCount. The address is first + position × 48, so
    /// position 3 gives first + 144 bytes.
    /// </summary>
    internal static unsafe HPCPlugin.FileList* FileListAt(std.vector_FileList* list, uint position) {
        return (HPCPlugin.FileList*)(*(byte**)list + position * (uint)FileListEntrySize);
    }

    /// <summary>
    /// Divides the byte span last − first by 48; a 96-byte span means 2 elements. A list with both
    /// pointers null gives 0.
    /// </summary>
    internal static unsafe uint FileListCount(std.vector_FileList* list) {
        return (uint)((*(byte**)((byte*)list + 4) - *(byte**)list) / FileListEntrySize);
    }

    /// <summary>
    /// Destroys the elements and returns the block, both through FileListTidy.
    /// </summary>
    internal static unsafe void FileListDestroy(std.vector_FileList* list) {
        FileListTidy(list);
    }

    /// <summary>
    /// All three pointers start null, which FileListTidy treats as nothing allocated.
    /// </summary>
    internal static unsafe std.vector_FileList* FileListConstruct(std.vector_FileList* list) {
        *(HPCPlugin.FileList**)list = null;
        *(HPCPlugin.FileList**)((byte*)list + 4) = null;
        *(HPCPlugin.FileList**)((byte*)list + 8) = null;
        return list;
    }

    /// <summary>
    /// Two string iterators are unequal whenever they point at different characters.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEqual(std._String_const_iterator* iterator, std._String_const_iterator* other) {
        return *(char**)iterator != *(char**)other;
    }

    /// <summary>
    /// Advances by one wide character, which is two bytes.
    /// </summary>
    internal static unsafe std._String_const_iterator* IteratorIncrement(std._String_const_iterator* iterator) {
        *(char**)iterator = *(char**)iterator + 1;
        return iterator;
    }

    /// <summary>
    /// Counts characters up to the terminating NUL, then assigns that many. An empty string is
    /// caught before the loop and gives length 0. text must point to a NUL-terminated string, since
    /// its first character is read without a null check.
    /// </summary>
    internal static unsafe std.wstring* AssignString(std.wstring* str, char* text) {
        uint length;
        if (*text == '\0') {
            length = 0u;
        } else {
            char* end = text;
            do {
                end++;
            } while (*end != '\0');
            length = (uint)(end - text);
        }
        return WstringAssign(str, text, length);
    }

    /// <summary>
    /// Looks up the module that holds string id. When none holds it, the string is left untouched
    /// and 0 comes back; otherwise the result of CStringTLoadString is returned.
    /// </summary>
    internal static unsafe int LoadString(ATL.CStringT_ATL* str, uint id) {
        HINSTANCE__* instance = AtlFindStringResourceInstance(id, 0);
        if (instance == null) {
            return 0;
        }
        return CStringTLoadString(str, instance, id);
    }

    internal static unsafe void DestroyString(ATL.CStringT_ATL* str) {
        DestroyCSimpleStringT((ATL.CSimpleStringT_ATL*)str);
    }

    /// <summary>
    /// Binds the new string to the shared CAtlStringMgr instance, the same one GetStringManager
    /// returns.
    /// </summary>
    internal static unsafe ATL.CStringT_ATL* ConstructString(ATL.CStringT_ATL* str) {
        ATL.IAtlStringMgr* manager = CAtlStringMgrGetInstance();
        ConstructCSimpleStringT((ATL.CSimpleStringT_ATL*)str, manager);
        return str;
    }

    /// <summary>
    /// The first field of a CSimpleStringT is its character pointer; GetStringData steps 16 bytes
    /// back from it to reach the header.
    /// </summary>
    internal static unsafe char* GetStringPointer(ATL.CSimpleStringT_ATL* str) {
        return *(char**)str;
    }

    /// <summary>
    /// These accessors give the addresses of the three vector pointers: first at offset 0, last at
    /// 4 and end of storage at 8. The const and non-const forms return the same address.
    /// </summary>
    internal static unsafe HPCPlugin.FileList** GetEndRef(std._Vector_alloc_FileList* value) {
        return (HPCPlugin.FileList**)((byte*)value + 8);
    }

    internal static unsafe HPCPlugin.FileList** GetLastRef(std._Vector_alloc_FileList* value) {
        return (HPCPlugin.FileList**)((byte*)value + 4);
    }

    internal static unsafe HPCPlugin.FileList** GetLastConstRef(std._Vector_alloc_FileList* value) {
        return (HPCPlugin.FileList**)((byte*)value + 4);
    }

    internal static unsafe HPCPlugin.FileList** GetFirstRef(std._Vector_alloc_FileList* value) {
        return (HPCPlugin.FileList**)value;
    }

    internal static unsafe HPCPlugin.FileList** GetFirstConstRef(std._Vector_alloc_FileList* value) {
        return (HPCPlugin.FileList**)value;
    }

    /// <summary>
    /// The allocator, the vector data and the compressed pair all start at the vector's own
    /// address, so these casts return their argument unchanged.
    /// </summary>
    internal static unsafe std._Wrap_alloc_FileList* GetAllocator(std._Vector_alloc_FileList* value) {
        return (std._Wrap_alloc_FileList*)value;
    }

    internal static unsafe void DestroyVectorValue(std._Vector_alloc_FileList* value) {
    }

    internal static unsafe std._Vector_alloc_FileList* ConstructVectorValue(std._Vector_alloc_FileList* value) {
        *(HPCPlugin.FileList**)value = null;
        *(HPCPlugin.FileList**)((byte*)value + 4) = null;
        *(HPCPlugin.FileList**)((byte*)value + 8) = null;
        return value;
    }

    internal static unsafe void OrphanRange(std.vector_FileList* list, HPCPlugin.FileList* first, HPCPlugin.FileList* last) {
    }

    /// <summary>
    /// Does nothing for a list whose first pointer is null. Otherwise it destroys each element and
    /// frees the block with a count of (end − first) / 48, which is the capacity, not the size. It
    /// then nulls all three pointers, so a second call finds nothing to free.
    /// </summary>
    internal static unsafe void FileListTidy(std.vector_FileList* list) {
        HPCPlugin.FileList* first = *(HPCPlugin.FileList**)list;
        if (first != null) {
            HPCPlugin.FileList* last = *(HPCPlugin.FileList**)((byte*)list + 4);
            HPCPlugin.FileList* current = first;
            while (current != last) {
                DeleteFileList(current, 0u);
                current = (HPCPlugin.FileList*)((byte*)current + FileListEntrySize);
            }
            first = *(HPCPlugin.FileList**)list;
            StdDeallocate((void*)first, (uint)((*(byte**)((byte*)list + 8) - (byte*)first) / FileListEntrySize), (uint)FileListEntrySize);
            *(HPCPlugin.FileList**)list = null;
            *(HPCPlugin.FileList**)((byte*)list + 4) = null;
            *(HPCPlugin.FileList**)((byte*)list + 8) = null;
        }
    }

    /// <summary>
    /// True for a pointer in the half-open range [first, last); last itself, one past the final
    /// element, is outside.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsInside(std.vector_FileList* list, HPCPlugin.FileList* pointer) {
        return pointer < *(HPCPlugin.FileList**)((byte*)list + 4) && *(HPCPlugin.FileList**)list <= pointer;
    }

    /// <summary>
    /// Destroys the elements in [first, last) but frees no storage and moves no vector pointer;
    /// updating last is left to the caller.
    /// </summary>
    internal static unsafe void DestroyRange(std.vector_FileList* list, HPCPlugin.FileList* first, HPCPlugin.FileList* last) {
        HPCPlugin.FileList* current = first;
        while (current != last) {
            DeleteFileList(current, 0u);
            current = (HPCPlugin.FileList*)((byte*)current + FileListEntrySize);
        }
    }

    /// <summary>
    /// Same lookups that ConstructString and LoadString make inline.
    /// </summary>
    internal static unsafe ATL.IAtlStringMgr* GetStringManager() {
        return CAtlStringMgrGetInstance();
    }

    internal static unsafe HINSTANCE__* FindStringResourceHandle(uint id) {
        return AtlFindStringResourceInstance(id, 0);
    }

    internal static unsafe std._Wrap_alloc_FileList* GetPairAllocator(std._Compressed_pair_FileList* pair) {
        return (std._Wrap_alloc_FileList*)pair;
    }

    /// <summary>
    /// Frees count slots of 48 bytes through StdDeallocate; the allocator argument is not read.
    /// </summary>
    internal static unsafe void Deallocate(std._Wrap_alloc_FileList* allocator, HPCPlugin.FileList* pointer, uint count) {
        StdDeallocate((void*)pointer, count, (uint)FileListEntrySize);
    }

    internal static unsafe std._Vector_val_FileList* GetVectorData(std._Vector_alloc_FileList* value) {
        return (std._Vector_val_FileList*)value;
    }

    internal static unsafe std._Vector_val_FileList* GetVectorDataConst(std._Vector_alloc_FileList* value) {
        return (std._Vector_val_FileList*)value;
    }

    /// <summary>
    /// Grows by half the current capacity unless that would pass MaxFileListCount, and never below
    /// the requested count. Capacity 10 with count 11 gives 15. Capacity 0 with count 1 gives 0
    /// from the first step, then 1. Capacity 60,000,000 fails the check, because MaxFileListCount −
    /// 30,000,000 is smaller than it, so growth falls back to count.
    /// </summary>
    internal static unsafe uint CalculateGrowth(std.vector_FileList* list, uint count) {
        uint capacity = (uint)((*(byte**)((byte*)list + 8) - *(byte**)list) / FileListEntrySize);
        uint half = capacity >> 1;
        uint growth;
        if (MaxFileListCount - half < capacity) {
            growth = 0u;
        } else {
            growth = half + capacity;
        }
        if (growth < count) {
            growth = count;
        }
        return growth;
    }

    /// <summary>
    /// The list is not read; the ceiling is the fixed MaxFileListCount, as in the three allocator
    /// max-size helpers.
    /// </summary>
    internal static unsafe uint MaxSize(std.vector_FileList* list) {
        return MaxFileListCount;
    }

    /// <summary>
    /// Slots that are allocated but not yet used: (end − last) / 48.
    /// </summary>
    internal static unsafe uint UnusedCapacity(std.vector_FileList* list) {
        return (uint)((*(byte**)((byte*)list + 8) - *(byte**)((byte*)list + 4)) / FileListEntrySize);
    }

    internal static unsafe std._Vector_val_FileList* GetPairVectorData(std._Compressed_pair_FileList* pair) {
        return (std._Vector_val_FileList*)pair;
    }

    internal static unsafe std._Vector_val_FileList* GetPairVectorDataConst(std._Compressed_pair_FileList* pair) {
        return (std._Vector_val_FileList*)pair;
    }

    internal static unsafe uint AllocatorMaxSize(std._Wrap_alloc_FileList* allocator, std._Nil nil) {
        return MaxFileListCount;
    }

    /// <summary>
    /// Asks StdAllocate for count slots of 48 bytes, passing true as the third argument, just as
    /// WrapAllocate does.
    /// </summary>
    internal static unsafe HPCPlugin.FileList* Allocate(std._Wrap_alloc_FileList* allocator, uint count) {
        return (HPCPlugin.FileList*)StdAllocate(count, (uint)FileListEntrySize, true);
    }

    internal static unsafe HPCPlugin.FileList** GetEndConstRef(std._Vector_alloc_FileList* value) {
        return (HPCPlugin.FileList**)((byte*)value + 8);
    }

    internal static unsafe std._Wrap_alloc_FileList* GetAllocatorConst(std._Vector_alloc_FileList* value) {
        return (std._Wrap_alloc_FileList*)value;
    }

    /// <summary>
    /// Same span as the capacity in CalculateGrowth, (end − first) / 48; FileListCount uses last
    /// instead of end.
    /// </summary>
    internal static unsafe uint FileListCapacity(std.vector_FileList* list) {
        return (uint)((*(byte**)((byte*)list + 8) - *(byte**)list) / FileListEntrySize);
    }

    internal static unsafe void WrapDeallocate(std.allocator_FileList* allocator, HPCPlugin.FileList* pointer, uint count) {
        StdDeallocate((void*)pointer, count, (uint)FileListEntrySize);
    }

    internal static unsafe std._Wrap_alloc_FileList* GetPairAllocatorConst(std._Compressed_pair_FileList* pair) {
        return (std._Wrap_alloc_FileList*)pair;
    }

    internal static unsafe uint WrapMaxSizeStatic(std.allocator_FileList* allocator) {
        return MaxFileListCount;
    }

    internal static unsafe HPCPlugin.FileList* WrapAllocate(std.allocator_FileList* allocator, uint count) {
        return (HPCPlugin.FileList*)StdAllocate(count, (uint)FileListEntrySize, true);
    }

    internal static unsafe uint WrapMaxSize(std.allocator_FileList* allocator) {
        return MaxFileListCount;
    }

    /// <summary>
    /// Returns the pointer unchanged, as the Forward helpers below do.
    /// </summary>
    internal static unsafe HPCPlugin.FileList* Unfancy(HPCPlugin.FileList* value) {
        return value;
    }

    internal static unsafe HPCPlugin.FileList* UnfancyPointer(HPCPlugin.FileList* pointer) {
        return pointer;
    }

    /// <summary>
    /// A null destination is skipped. If ConstructFileListCopy throws, the finally calls the two-argument delete on
    /// the slot before the exception continues. On success nothing is released.
    /// </summary>
    internal static unsafe void ConstructElement(std._Wrap_alloc_FileList* allocator, HPCPlugin.FileList* pointer, HPCPlugin.FileList* source) {
        if (pointer == null) {
            return;
        }
        bool constructed = false;
        try {
            ConstructFileListCopy(pointer, source);
            constructed = true;
        } finally {
            if (!constructed) {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    /// <summary>
    /// Same steps as ConstructElement: a null slot is skipped, and if ConstructFileListCopy throws,
    /// the two-argument delete runs on the slot before the exception continues. The Wrap construct
    /// helpers and their Static forms repeat these steps.
    /// </summary>
    internal static unsafe void ConstructElementCopy(std._Wrap_alloc_FileList* allocator, HPCPlugin.FileList* pointer, HPCPlugin.FileList* source) {
        if (pointer == null) {
            return;
        }
        bool constructed = false;
        try {
            ConstructFileListCopy(pointer, source);
            constructed = true;
        } finally {
            if (!constructed) {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    /// <summary>
    /// The tag only selects this overload; the body nulls the first, last and end pointers, as
    /// FileListConstruct does.
    /// </summary>
    internal static unsafe std._Compressed_pair_FileList* ConstructCompressedPair(std._Compressed_pair_FileList* pair, std._Zero_then_variadic_args_t tag) {
        *(HPCPlugin.FileList**)pair = null;
        *(HPCPlugin.FileList**)((byte*)pair + 4) = null;
        *(HPCPlugin.FileList**)((byte*)pair + 8) = null;
        return pair;
    }

    internal static unsafe void DestroyRangeWithAllocator(HPCPlugin.FileList* first, HPCPlugin.FileList* last, std._Wrap_alloc_FileList* allocator) {
        HPCPlugin.FileList* current = first;
        while (current != last) {
            DeleteFileList(current, 0u);
            current = (HPCPlugin.FileList*)((byte*)current + FileListEntrySize);
        }
    }

    /// <summary>
    /// Passes the list itself as the allocator, which works because the allocator shares the
    /// vector's address.
    /// </summary>
    internal static unsafe HPCPlugin.FileList* UninitializedMove(std.vector_FileList* list, HPCPlugin.FileList* first, HPCPlugin.FileList* last, HPCPlugin.FileList* destination) {
        return StdUninitializedMove(first, last, destination, (std._Wrap_alloc_FileList*)list);
    }

    internal static unsafe std._Vector_val_FileList* ConstructVectorData(std._Vector_val_FileList* data) {
        *(HPCPlugin.FileList**)data = null;
        *(HPCPlugin.FileList**)((byte*)data + 4) = null;
        *(HPCPlugin.FileList**)((byte*)data + 8) = null;
        return data;
    }

    internal static unsafe std._Wrap_alloc_FileList* ConstructAllocator(std._Wrap_alloc_FileList* allocator) {
        return allocator;
    }

    internal static unsafe std.allocator_FileList* ConstructWrapAllocator(std.allocator_FileList* allocator) {
        return allocator;
    }

    internal static unsafe HPCPlugin.FileList* Forward(HPCPlugin.FileList* argument) {
        return argument;
    }

    /// <summary>
    /// Same null skip and exception cleanup as ConstructElement.
    /// </summary>
    internal static unsafe void WrapConstructElementStatic(std.allocator_FileList* allocator, HPCPlugin.FileList* pointer, HPCPlugin.FileList* source) {
        if (pointer == null) {
            return;
        }
        bool constructed = false;
        try {
            ConstructFileListCopy(pointer, source);
            constructed = true;
        } finally {
            if (!constructed) {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    internal static unsafe HPCPlugin.FileList* ForwardCopy(HPCPlugin.FileList* argument) {
        return argument;
    }

    internal static unsafe void WrapConstructElementCopyStatic(std.allocator_FileList* allocator, HPCPlugin.FileList* pointer, HPCPlugin.FileList* source) {
        if (pointer == null) {
            return;
        }
        bool constructed = false;
        try {
            ConstructFileListCopy(pointer, source);
            constructed = true;
        } finally {
            if (!constructed) {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    /// <summary>
    /// Same loop as DestroyRange; the false_type tag only picks this overload.
    /// </summary>
    internal static unsafe void DestroyRangeTagged(HPCPlugin.FileList* first, HPCPlugin.FileList* last, std._Wrap_alloc_FileList* allocator, std.false_type tag) {
        while (first != last) {
            DeleteFileList(first, 0u);
            first = (HPCPlugin.FileList*)((byte*)first + FileListEntrySize);
        }
    }

    internal static unsafe void WrapConstructElement(std.allocator_FileList* allocator, HPCPlugin.FileList* pointer, HPCPlugin.FileList* source) {
        if (pointer == null) {
            return;
        }
        bool constructed = false;
        try {
            ConstructFileListCopy(pointer, source);
            constructed = true;
        } finally {
            if (!constructed) {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    internal static unsafe void WrapConstructElementCopy(std.allocator_FileList* allocator, HPCPlugin.FileList* pointer, HPCPlugin.FileList* source) {
        if (pointer == null) {
            return;
        }
        bool constructed = false;
        try {
            ConstructFileListCopy(pointer, source);
            constructed = true;
        } finally {
            if (!constructed) {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    /// <summary>
    /// Destroys one element in place through DeleteFileList with flag 0 and leaves its storage
    /// allocated, as every element-destroy helper here does.
    /// </summary>
    internal static unsafe void DestroyElement(std._Wrap_alloc_FileList* allocator, HPCPlugin.FileList* pointer) {
        DeleteFileList(pointer, 0u);
    }

    internal static unsafe HPCPlugin.FileList* ForwardSource(HPCPlugin.FileList* source) {
        return source;
    }

    internal static unsafe HPCPlugin.FileList** AssignPointer(HPCPlugin.FileList** destination, HPCPlugin.FileList* source) {
        *destination = source;
        return destination;
    }

    internal static unsafe void WrapDestroyElementStatic(std.allocator_FileList* allocator, HPCPlugin.FileList* pointer) {
        DeleteFileList(pointer, 0u);
    }

    internal static unsafe HPCPlugin.FileList* ForwardArgument(HPCPlugin.FileList* argument) {
        return argument;
    }

    internal static unsafe void WrapDestroyElement(std.allocator_FileList* allocator, HPCPlugin.FileList* pointer) {
        DeleteFileList(pointer, 0u);
    }

    /// <summary>
    /// Unlike the copy helpers, the move path has no try/finally, so nothing is deleted if
    /// ConstructFileListMove throws; a null slot is still skipped.
    /// </summary>
    internal static unsafe void MoveConstructElement(std._Wrap_alloc_FileList* allocator, HPCPlugin.FileList* pointer, HPCPlugin.FileList* source) {
        if (pointer != null) {
            ConstructFileListMove(pointer, source);
        }
    }

    internal static unsafe HPCPlugin.FileList* ForwardItem(HPCPlugin.FileList* argument) {
        return argument;
    }

    internal static unsafe void WrapMoveConstructElementStatic(std.allocator_FileList* allocator, HPCPlugin.FileList* pointer, HPCPlugin.FileList* source) {
        if (pointer != null) {
            ConstructFileListMove(pointer, source);
        }
    }

    internal static unsafe void WrapMoveConstructElement(std.allocator_FileList* allocator, HPCPlugin.FileList* pointer, HPCPlugin.FileList* source) {
        if (pointer != null) {
            ConstructFileListMove(pointer, source);
        }
    }

    /// <summary>
    /// String resources sit in blocks of 16, and the block number is (id &gt;&gt; 4) + 1, so ids
    /// 0–15 are in block 1 and id 35 is in block 3. FindResourceExW takes the type before the name
    /// and adds a language, while the two-argument overload's FindResourceW takes the name first;
    /// both ask for the same block. A missing block gives null.
    /// </summary>
    internal static unsafe ATL.ATLSTRINGRESOURCEIMAGE* GetStringResourceImage(HINSTANCE__* instance, uint id, ushort language) {
        HRSRC__* resource = FindResourceExW(instance, 6, (ushort)((id >> 4) + 1u), language);
        if (resource == null) {
            return null;
        }
        return AtlGetStringResourceImage(instance, resource, id);
    }

    /// <summary>
    /// The Win32 heap handle is kept at offset 4 of the wrapper and is used with flags 0 by all
    /// three heap helpers.
    /// </summary>
    internal static unsafe void* HeapAllocate(ATL.CWin32Heap* heap, uint size) {
        return HeapAlloc(*(void**)((byte*)heap + 4), 0u, size);
    }

    /// <summary>
    /// A null pointer is skipped, so releasing null does nothing.
    /// </summary>
    internal static unsafe void HeapRelease(ATL.CWin32Heap* heap, void* pointer) {
        if (pointer != null) {
            HeapFree(*(void**)((byte*)heap + 4), 0u, pointer);
        }
    }

    internal static unsafe uint HeapGetSize(ATL.CWin32Heap* heap, void* pointer) {
        return HeapSize(*(void**)((byte*)heap + 4), 0u, pointer);
    }

    /// <summary>
    /// Nulls the manager and sets both length fields and the two 16-bit slots after the header to
    /// 0; the characters start at offset 16, so the text is empty and terminated. The count at
    /// offset 12 starts at 2, which is above 1, so PrepareWrite treats this data as shared and
    /// GrowBuffer forks before any write.
    /// </summary>
    internal static unsafe ATL.CNilStringData* ConstructNilStringData(ATL.CNilStringData* data) {
        *(ATL.IAtlStringMgr**)data = null;
        *(int*)((byte*)data + 12) = 2;
        *(int*)((byte*)data + 4) = 0;
        *(int*)((byte*)data + 8) = 0;
        *(short*)((byte*)data + 16) = 0;
        *(short*)((byte*)data + 18) = 0;
        return data;
    }

    /// <summary>
    /// Sets the manager slot that ConstructNilStringData cleared.
    /// </summary>
    internal static unsafe void SetStringManager(ATL.CNilStringData* data, ATL.IAtlStringMgr* manager) {
        *(ATL.IAtlStringMgr**)data = manager;
    }

    /// <summary>
    /// Multiplies in 64 bits and compares with 4,294,967,295. For example, 70,000 × 70,000 =
    /// 4,900,000,000 overflows, so ArithmeticOverflowResult comes back and *result keeps its old
    /// value; otherwise 0 is returned.
    /// </summary>
    internal static unsafe int AtlMultiply(uint* result, uint left, uint right) {
        ulong product = (ulong)left * (ulong)right;
        if (product > 4294967295ul) {
            return ArithmeticOverflowResult;
        }
        *result = (uint)product;
        return 0;
    }

    /// <summary>
    /// Checks before adding, so the sum never wraps: left 4,294,967,000 leaves only 295 of
    /// headroom, and right 300 fails.
    /// </summary>
    internal static unsafe int AtlAdd(uint* result, uint left, uint right) {
        if (uint.MaxValue - left < right) {
            return ArithmeticOverflowResult;
        }
        *result = left + right;
        return 0;
    }

    /// <summary>
    /// alignment must be a power of two for the mask to work. n 13 with alignment 8 gives 20 &amp;
    /// ~7 = 16, and n 16 stays 16.
    /// </summary>
    internal static int AlignUp(int n, uint alignment) {
        return (int)alignment + n - 1 & ~((int)alignment - 1);
    }

    /// <summary>
    /// Same check as AtlMultiply.
    /// </summary>
    internal static unsafe int AtlMultiplySize(uint* result, uint left, uint right) {
        ulong product = (ulong)left * (ulong)right;
        if (product > 4294967295ul) {
            return ArithmeticOverflowResult;
        }
        *result = (uint)product;
        return 0;
    }

    internal static unsafe int AtlAddSize(uint* result, uint left, uint right) {
        if (uint.MaxValue - left < right) {
            return ArithmeticOverflowResult;
        }
        *result = left + right;
        return 0;
    }

    internal static unsafe ATL.IAtlStringMgr* GetStringManagerInterface(ATL.CAtlStringMgr* manager) {
        return (ATL.IAtlStringMgr*)manager;
    }

    /// <summary>
    /// Creating the manager instance is the only effect; the result is always true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitializeStringManager() {
        CAtlStringMgrGetInstance();
        return true;
    }

    /// <summary>
    /// Unlike InitializeStringManager, this also sets g_StringManagerInitialized.
    /// </summary>
    internal static unsafe void EnsureStringManager() {
        CAtlStringMgrGetInstance();
        g_StringManagerInitialized = true;
    }

    /// <summary>
    /// Both counts are in wide characters, so each is doubled to bytes; a 10-character destination
    /// allows 20 bytes. The destination size comes first, so CrtMemcpyS can compare it with the
    /// byte count.
    /// </summary>
    internal static unsafe void CopyCharacters(char* destination, uint destinationLength, char* source, int count) {
        CrtMemcpyS((void*)destination, destinationLength << 1, (void*)source, (uint)(count << 1));
    }

    /// <summary>
    /// The CStringData header sits 16 bytes before the characters; AttachStringData does the
    /// inverse and stores data + 16.
    /// </summary>
    internal static unsafe ATL.CStringData* GetStringData(ATL.CSimpleStringT_ATL* str) {
        return (ATL.CStringData*)(*(byte**)str - 16);
    }

    /// <summary>
    /// Raises the error through AtlThrowImpl with a fixed code.
    /// </summary>
    internal static void ThrowOutOfMemory() {
        AtlThrowImpl(-2147024882);
    }

    internal static unsafe void AttachStringData(ATL.CSimpleStringT_ATL* str, ATL.CStringData* data) {
        *(char**)str = (char*)((byte*)data + 16);
    }

    /// <summary>
    /// Reads the header fields: the data length at offset 4, the allocated length at 8 and a count
    /// at 12. A request shorter than the current data is raised to the data length, so growing
    /// never cuts the text.
    /// </summary>
    internal static unsafe void GrowBuffer(ATL.CSimpleStringT_ATL* str, int length) {
        ATL.CStringData* data = (ATL.CStringData*)(*(byte**)str - 16);
        int dataLength = *(int*)((byte*)data + 4);
        if (dataLength > length) {
            length = dataLength;
        }
        // A shared buffer takes the CSimpleStringTFork path instead of being resized in place, so other holders
        // keep their text.
        if (*(int*)((byte*)data + 12) > 1) {
            CSimpleStringTFork(str, length);
        } else {
            // Grows by half for buffers of up to 1,073,741,824 characters and by a fixed 1,048,576
            // above that, then takes at least length. Allocated 100 with length 120 becomes 150;
            // with length 200, 150 is too small, so 200 is used.
            int allocLength = *(int*)((byte*)data + 8);
            if (allocLength < length) {
                int newLength = allocLength;
                if (newLength > 1073741824) {
                    newLength = newLength + 1048576;
                } else {
                    newLength = newLength / 2 + newLength;
                }
                if (newLength < length) {
                    newLength = length;
                }
                CSimpleStringTReallocate(str, newLength);
            }
        }
    }

    internal static unsafe char* PrepareWrite(ATL.CSimpleStringT_ATL* str, int length) {
        // A negative length raises an error through AtlThrowImpl before the header is read.
        if (length < 0) {
            AtlThrowImpl(-2147024809);
        }
        ATL.CStringData* data = (ATL.CStringData*)(*(byte**)str - 16);
        // ORs 1 − count with allocated − length; the result is negative when the count is above 1
        // or the buffer is too small. Count 1, allocated 10 and length 20 give 0 | −10, so
        // GrowBuffer runs.
        if ((1 - *(int*)((byte*)data + 12) | *(int*)((byte*)data + 8) - length) < 0) {
            GrowBuffer(str, length);
        }
        // Read after any call to GrowBuffer, since a fork or reallocation can point the string at
        // new storage.
        return *(char**)str;
    }

    /// <summary>
    /// Passes straight to PrepareWrite, so it gets the same sharing and size checks.
    /// </summary>
    internal static unsafe char* GetBuffer(ATL.CSimpleStringT_ATL* str, int minBufferLength) {
        return PrepareWrite(str, minBufferLength);
    }

    /// <summary>
    /// Assigns the whole of right, from position 0 with the largest count, without the
    /// self-assignment check that CopyAssignString makes.
    /// </summary>
    internal static unsafe std.wstring* AssignString(std.wstring* str, std.wstring* right) {
        return WstringAssign(str, right, 0u, uint.MaxValue);
    }

    internal static unsafe int CreateDirectory(char* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes) {
        return CreateDirectoryW(lpPathName, lpSecurityAttributes);
    }

    /// <summary>
    /// With right positive, overflow means left &gt; int.MaxValue − right; otherwise it means left
    /// &lt; int.MinValue − right. Left −2,147,483,600 with right −100 fails the second test, since
    /// int.MinValue − (−100) is −2,147,483,548. With right 0, neither test can fail.
    /// </summary>
    internal static unsafe int AtlAddInt(int* result, int left, int right) {
        if (right > 0 ? left > int.MaxValue - right : left < int.MinValue - right) {
            return ArithmeticOverflowResult;
        }
        *result = left + right;
        return 0;
    }

    internal static unsafe void PropagateAllocator(std._Wrap_alloc_wchar_t* left, std._Wrap_alloc_wchar_t* right, std.false_type tag) {
    }

    internal static unsafe void PropagateAllocator(std._Wrap_alloc_wchar_t* left, std._Wrap_alloc_wchar_t* right) {
    }

    internal static unsafe void FreeContainerProxy(std._String_alloc* container, std._Wrap_alloc_wchar_t* allocator) {
    }

    /// <summary>
    /// Uses WstringAssignRange rather than WstringAssign, with the same position 0 and maximal
    /// count.
    /// </summary>
    internal static unsafe std.wstring* AssignWideString(std.wstring* str, std.wstring* right) {
        return WstringAssignRange(str, right, 0u, uint.MaxValue);
    }

    internal static unsafe std.wstring* CopyAssignString(std.wstring* str, std.wstring* right) {
        if (str != right) {
            WstringAssignRange(str, right, 0u, uint.MaxValue);
        }
        return str;
    }

    /// <summary>
    /// Reads the byte at offset 16 of the director; any nonzero value counts as true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetDirectorFlag(CProgressDlgDirector* director) {
        return *(byte*)((byte*)director + 16) != 0;
    }

    /// <summary>
    /// True only when CStringTCompare returns 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringEquals(ATL.CStringT_MFC* str, char* text) {
        return CStringTCompare(str, text) == 0;
    }

    internal static unsafe ATL.ATLSTRINGRESOURCEIMAGE* GetStringResourceImage(HINSTANCE__* instance, uint id) {
        HRSRC__* resource = FindResourceW(instance, (ushort)((id >> 4) + 1u), 6);
        if (resource == null) {
            return null;
        }
        return AtlGetStringResourceImage(instance, resource, id);
    }

    /// <summary>
    /// Returns the given length unchanged; source is not read.
    /// </summary>
    internal static unsafe int GetStringLength(char* source, int length) {
        return length;
    }

    /// <summary>
    /// A null pointer gives 0; otherwise characters are counted up to the terminating NUL.
    /// GetStringLength(char*) does the same.
    /// </summary>
    internal static unsafe int SafeStringLength(char* str) {
        if (str == null) {
            return 0;
        }
        char* end = str;
        while (*end != '\0') {
            end++;
        }
        return (int)(end - str);
    }

    internal static unsafe int GetStringLength(char* source) {
        if (source == null) {
            return 0;
        }
        char* end = source;
        while (*end != '\0') {
            end++;
        }
        return (int)(end - source);
    }

    /// <summary>
    /// Codes 0 and 80 come back unchanged. Code 12 calls AfxThrowMemoryException, and 22 and 34
    /// call AfxThrowInvalidArgException. Any other code also calls AfxThrowInvalidArgException and
    /// returns 0 if that call returns.
    /// </summary>
    internal static int AfxCrtErrorCheck(int error) {
        switch (error) {
        case 0:
        case 80:
            return error;
        case 12:
            AfxThrowMemoryException();
            AfxThrowInvalidArgException();
            return error;
        case 22:
        case 34:
            AfxThrowInvalidArgException();
            return error;
        default:
            AfxThrowInvalidArgException();
            return 0;
        }
    }
}
