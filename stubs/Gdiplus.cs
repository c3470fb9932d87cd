// The GDI+ types the plug-in names, laid out as the flat API's wrappers are (native pointer and last
// status where the code reads them). The flat API itself is Debian's libgdiplus: no stand-in. Also
// stands in for ATL CImage's GDI+ start: its static CInitGDIPlus and CDCCache, and CInitGDIPlus::Init.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Gdiplus
{
    internal enum Status { Ok, GenericError, InvalidParameter, OutOfMemory, ObjectBusy, InsufficientBuffer, NotImplemented, Win32Error, WrongState, Aborted, FileNotFound, ValueOverflow, AccessDenied, UnknownImageFormat, FontFamilyNotFound, FontStyleNotFound, NotTrueTypeFont, UnsupportedGdiplusVersion, GdiplusNotInitialized, PropertyNotFound, PropertyNotSupported }
    internal enum Unit { UnitWorld, UnitDisplay, UnitPixel, UnitPoint, UnitInch, UnitDocument, UnitMillimeter }
    internal enum MatrixOrder { MatrixOrderPrepend, MatrixOrderAppend }
    internal enum TextRenderingHint { TextRenderingHintSystemDefault, TextRenderingHintSingleBitPerPixelGridFit, TextRenderingHintSingleBitPerPixel, TextRenderingHintAntiAliasGridFit, TextRenderingHintAntiAlias, TextRenderingHintClearTypeGridFit }

    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Brush { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Pen { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Graphics { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Image { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Bitmap { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct Color { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct Rect { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct RectF { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Point { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct PointF { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Size { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SizeF { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct StringFormat { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Font { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FontFamily { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FontCollection { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GraphicsPath { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpBrush { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpPen { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpGraphics { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpImage { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpBitmap { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpStringFormat { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpFont { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpFontFamily { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpFontCollection { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GpPath { }
}

internal unsafe partial class Module1
{
    [DllImport("gdiplus")] internal static extern void* GdipAlloc(uint size);
    [DllImport("gdiplus")] internal static extern void GdipFree(void* ptr);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipCreatePen2(Gdiplus.GpBrush* brush, float width, Gdiplus.Unit unit, Gdiplus.GpPen** pen);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipFillRectangleI(Gdiplus.GpGraphics* graphics, Gdiplus.GpBrush* brush, int x, int y, int width, int height);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipDeleteGraphics(Gdiplus.GpGraphics* graphics);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipResetWorldTransform(Gdiplus.GpGraphics* graphics);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipScaleWorldTransform(Gdiplus.GpGraphics* graphics, float sx, float sy, Gdiplus.MatrixOrder order);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipTranslateWorldTransform(Gdiplus.GpGraphics* graphics, float dx, float dy, Gdiplus.MatrixOrder order);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipDrawImageRectI(Gdiplus.GpGraphics* graphics, Gdiplus.GpImage* image, int x, int y, int width, int height);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipDrawImagePointsI(Gdiplus.GpGraphics* graphics, Gdiplus.GpImage* image, Gdiplus.Point* dstpoints, int count);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipBitmapSetPixel(Gdiplus.GpBitmap* bitmap, int x, int y, uint color);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipCreateStringFormat(int formatAttributes, ushort language, Gdiplus.GpStringFormat** format);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipCloneStringFormat(Gdiplus.GpStringFormat* format, Gdiplus.GpStringFormat** newFormat);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipDeleteStringFormat(Gdiplus.GpStringFormat* format);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipDeleteFont(Gdiplus.GpFont* font);
    [DllImport("gdiplus", CharSet = CharSet.Unicode)] internal static extern Gdiplus.Status GdipCreateFontFamilyFromName(char* name, Gdiplus.GpFontCollection* fontCollection, Gdiplus.GpFontFamily** fontFamily);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipDeleteFontFamily(Gdiplus.GpFontFamily* fontFamily);
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdipSetTextRenderingHint(Gdiplus.GpGraphics* graphics, Gdiplus.TextRenderingHint mode);
    /// <summary>input: GdiplusStartupInput (version +0, debug callback +4, two suppress flags +8, +12).</summary>
    [DllImport("gdiplus")] internal static extern Gdiplus.Status GdiplusStartup(uint* token, uint* input, void* output);
    [DllImport("gdiplus")] internal static extern void GdiplusShutdown(uint token);

    private static ATL.CImage.CInitGDIPlus* s_initGDIPlus;
    private static ATL.CImage.CDCCache* s_cache;

    [MethodImpl(MethodImplOptions.Synchronized)]
    internal static void ConstructStaticInitGDIPlus()
    {
        // The object is built on the first call rather than when the module loads, as ATL's static
        // CImage::s_initGDIPlus is. It lives in unmanaged memory, and its destructor runs at
        // process exit. The Synchronized attribute keeps two threads from both building it.
        if (s_initGDIPlus == null)
        {
            s_initGDIPlus = ConstructCInitGDIPlus((ATL.CImage.CInitGDIPlus*)Marshal.AllocHGlobal(sizeof(ATL.CImage.CInitGDIPlus)));
            _atexit_m(&dviAtExit);
        }
        static void dviAtExit() => DestroyCInitGDIPlus(s_initGDIPlus);
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    internal static void ConstructStaticDCCache()
    {
        // Same lazy pattern as ConstructStaticInitGDIPlus: the cache is built on the first call
        // instead of at module load, as ATL's static CImage::s_cache is, and destroyed at process
        // exit.
        if (s_cache == null)
        {
            s_cache = ConstructCDCCache((ATL.CImage.CDCCache*)Marshal.AllocHGlobal(sizeof(ATL.CImage.CDCCache)));
            _atexit_m(&dvjAtExit);
        }
        static void dvjAtExit() => DestroyCDCCache(s_cache);
    }

    /// <summary>
    /// CImage::CInitGDIPlus::Init: starts GDI+ once, under the critical section at +4, keeping the
    /// token at +0 for ReleaseGDIPlus. False if the section failed (error at +32) or GdiplusStartup did.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitGDIPlus()
    {
        ConstructStaticInitGDIPlus();
        if (*(int*)((byte*)s_initGDIPlus + 32) != 0)
        {
            return false;
        }
        _RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)s_initGDIPlus + 4);
        EnterCriticalSection(section);
        bool started = *(uint*)s_initGDIPlus != 0;
        if (!started)
        {
            uint* input = stackalloc uint[] { 1, 0, 0, 0 };
            started = GdiplusStartup((uint*)s_initGDIPlus, input, null) == Gdiplus.Status.Ok;
        }
        LeaveCriticalSection(section);
        return started;
    }
}
