/*
 * Tests run the module's GDI+ wrapper functions against real GDI+ bitmaps made through P/Invoke,
 * then read pixels back to check what each call drew. NewBitmap starts GDI+ through the module,
 * creates a transparent bitmap and puts its graphics context into a wrapper Graphics. SolidBrush
 * does the same for a brush, so each wrapper holds a native pointer the test chose. Wrapper
 * structs are read at fixed offsets, with the native pointer at +0 and the last status at +4.
 * Pixels are compared as ARGB values, where 0 means fully transparent.
 */
using System.Runtime.InteropServices;
using Gdiplus;
using Xunit;

public unsafe class GdiplusTests
{
    /// <summary>
    /// Fully opaque ARGB colors.
    /// </summary>
    private const uint Red = 0xFFFF0000, Green = 0xFF00FF00, Blue = 0xFF0000FF;

    [DllImport("gdiplus")] private static extern Status GdipCreateBitmapFromScan0(int width, int height, int stride, int format, byte* scan0, GpBitmap** bitmap);
    [DllImport("gdiplus")] private static extern Status GdipGetImageGraphicsContext(GpImage* image, GpGraphics** graphics);
    [DllImport("gdiplus")] private static extern Status GdipBitmapGetPixel(GpBitmap* bitmap, int x, int y, uint* color);
    [DllImport("gdiplus")] private static extern Status GdipCreateSolidFill(uint color, GpBrush** brush);
    [DllImport("gdiplus")] private static extern Status GdipDrawLineI(GpGraphics* graphics, GpPen* pen, int x1, int y1, int x2, int y2);

    /// <summary>A 32bpp ARGB bitmap, all transparent, whose graphics goes into the Graphics at +0.</summary>
    private static GpBitmap* NewBitmap(int size, Graphics* graphics)
    {
        Assert.True(Module1.InitGDIPlus());
        GpBitmap* bitmap;
        GpGraphics* native;
        // A stride of 0 and a null scan0 let GDI+ allocate and own the pixel memory.
        Assert.Equal(Status.Ok, GdipCreateBitmapFromScan0(size, size, 0, 0x26200A, null, &bitmap));
        Assert.Equal(Status.Ok, GdipGetImageGraphicsContext((GpImage*)bitmap, &native));
        // The context becomes the wrapper's native pointer at +0, which the tests read back
        // directly.
        Module1.SetNativeGraphics(graphics, native);
        return bitmap;
    }

    private static Brush* SolidBrush(Brush* brush, uint color)
    {
        GpBrush* native;
        Assert.Equal(Status.Ok, GdipCreateSolidFill(color, &native));
        Module1.SetNativeBrush(brush, native);
        return brush;
    }

    private static uint Pixel(GpBitmap* bitmap, int x, int y)
    {
        uint color;
        Assert.Equal(Status.Ok, GdipBitmapGetPixel(bitmap, x, y, &color));
        return color;
    }

    [Fact]
    public void ShapesFillDrawAndSetPixels()
    {
        Graphics* graphics = stackalloc Graphics[1];
        Brush* brushes = stackalloc Brush[3];
        Rect* rect = stackalloc Rect[1];
        Pen* pen = stackalloc Pen[1];
        Bitmap* image = stackalloc Bitmap[1];
        Color* color = stackalloc Color[1];
        GpBitmap* bitmap = NewBitmap(40, graphics);
        // Both overloads are checked: red covers x 0 to 9, and green, given as a Rect, covers x 10
        // to 19, each over rows 0 to 9.
        Assert.Equal(Status.Ok, Module1.FillRectangle(graphics, SolidBrush(brushes, Red), 0, 0, 10, 10));
        Assert.Equal(Status.Ok, Module1.FillRectangle(graphics, SolidBrush(brushes + 1, Green), Module1.ConstructRect(rect, 10, 0, 10, 10)));
        Module1.ConstructPen(pen, SolidBrush(brushes + 2, Blue), 4f);
        // The pen keeps its construction status at +4.
        Assert.Equal(Status.Ok, *(Status*)((byte*)pen + 4));
        // The line is drawn directly through GDI+ with the wrapper's native pen and graphics; a
        // 4-pixel line along y 30 leaves row 35 empty.
        Assert.Equal(Status.Ok, GdipDrawLineI(*(GpGraphics**)graphics, *(GpPen**)pen, 0, 30, 40, 30));
        Module1.SetNativeImage((Image*)image, (GpImage*)bitmap);
        // The color's arguments run alpha, red, green, blue, so 255, 0, 0, 255 is opaque blue,
        // matching the check at (35, 5).
        Assert.Equal(Status.Ok, Module1.SetPixel(image, 35, 5, Module1.ConstructColor(color, 255, 0, 0, 255)));
        Assert.Equal(Red, Pixel(bitmap, 9, 9));
        Assert.Equal(Green, Pixel(bitmap, 10, 9));
        // (20, 10) lies below both filled squares and above the line.
        Assert.Equal(0u, Pixel(bitmap, 20, 10));
        Assert.Equal(Blue, Pixel(bitmap, 20, 30));
        Assert.Equal(0u, Pixel(bitmap, 20, 35));
        Assert.Equal(Blue, Pixel(bitmap, 35, 5));
        Assert.Equal(0u, Pixel(bitmap, 36, 5));
    }

    [Fact]
    public void ImagesDrawIntoRectangleAndThreePoints()
    {
        Graphics* graphics = stackalloc Graphics[2];
        Brush* brushes = stackalloc Brush[2];
        Image* image = stackalloc Image[1];
        Rect* rect = stackalloc Rect[1];
        Point* points = stackalloc Point[3];
        // The source is a 4 by 4 bitmap filled through the second Graphics, red in its left half
        // and green in its right half.
        Module1.SetNativeImage(image, (GpImage*)NewBitmap(4, graphics + 1));
        Module1.FillRectangle(graphics + 1, SolidBrush(brushes, Red), 0, 0, 2, 4);
        Module1.FillRectangle(graphics + 1, SolidBrush(brushes + 1, Green), 2, 0, 2, 4);
        GpBitmap* bitmap = NewBitmap(60, graphics);
        // In a 20 by 20 rectangle each source pixel becomes 5 by 5, so x 5 falls in red and x 15
        // in green.
        Assert.Equal(Status.Ok, Module1.DrawImage(graphics, image, Module1.ConstructRect(rect, 0, 0, 20, 20)));
        int* xy = (int*)points;
        // The points are upper-left (50, 0), upper-right (30, 0) and lower-left (50, 20), which
        // mirror the image into x 30 to 50, putting green at x 35 and red at x 45.
        xy[0] = 50; xy[1] = 0; xy[2] = 30; xy[3] = 0; xy[4] = 50; xy[5] = 20;
        Assert.Equal(Status.Ok, Module1.DrawImage(graphics, image, points, 3));
        Assert.Equal(Red, Pixel(bitmap, 5, 10));
        Assert.Equal(Green, Pixel(bitmap, 15, 10));
        Assert.Equal(0u, Pixel(bitmap, 25, 10));
        Assert.Equal(Green, Pixel(bitmap, 35, 10));
        Assert.Equal(Red, Pixel(bitmap, 45, 10));
        // (40, 25) is below the 20-pixel-high copy, and x 25 lies between the two copies.
        Assert.Equal(0u, Pixel(bitmap, 40, 25));
    }

    [Fact]
    public void TranslateAndScaleThenResetByRtlGuard()
    {
        Graphics* graphics = stackalloc Graphics[1];
        Brush* brushes = stackalloc Brush[2];
        AdjustForRTL* guard = stackalloc AdjustForRTL[1];
        GpBitmap* bitmap = NewBitmap(60, graphics);
        Assert.Equal(Status.Ok, Module1.TranslateTransform(graphics, 40f, 0f, MatrixOrder.MatrixOrderPrepend));
        // Both transforms are prepended, so a point maps to (2x + 40, 2y) and the red 5 by 5 fill
        // covers x 40 to 49 and y 0 to 9.
        Assert.Equal(Status.Ok, Module1.ScaleTransform(graphics, 2f, 2f, MatrixOrder.MatrixOrderPrepend));
        Module1.FillRectangle(graphics, SolidBrush(brushes, Red), 0, 0, 5, 5);
        *(int*)guard = 1;
        *(Graphics**)((byte*)guard + 4) = graphics;
        // Destroying the guard resets the transform, so the green fill lands untransformed at x
        // and y 0 to 4.
        Module1.DestroyAdjustForRTL(guard);
        Module1.FillRectangle(graphics, SolidBrush(brushes + 1, Green), 0, 0, 5, 5);
        Assert.Equal(Red, Pixel(bitmap, 49, 9));
        Assert.Equal(0u, Pixel(bitmap, 50, 9));
        Assert.Equal(Green, Pixel(bitmap, 4, 4));
        Assert.Equal(0u, Pixel(bitmap, 5, 5));
    }

    [Fact]
    public void FailedCallLeavesItsStatusAndOkKeepsIt()
    {
        Graphics* graphics = stackalloc Graphics[1];
        Brush* brushes = stackalloc Brush[2];
        NewBitmap(10, graphics);
        // brushes[0] was never given a native brush, so the call fails with InvalidParameter,
        // which the wrapper also records at +4.
        Assert.Equal(Status.InvalidParameter, Module1.FillRectangle(graphics, brushes, 0, 0, 5, 5));
        Assert.Equal(Status.InvalidParameter, *(Status*)((byte*)graphics + 4));
        Assert.Equal(Status.Ok, Module1.FillRectangle(graphics, SolidBrush(brushes + 1, Red), 0, 0, 5, 5));
        // A later call that returns Ok does not overwrite the recorded failure.
        Assert.Equal(Status.InvalidParameter, *(Status*)((byte*)graphics + 4));
    }

    [Fact]
    public void CheckedArithmeticAtItsBoundaries()
    {
        // Each failing checked call below returns this code and leaves its output as it was.
        const int overflow = -2147024362;
        uint result = 7;
        int sum = 7;
        // 65536 × 65536 is 2^32, one past uint's range, while 65536 × 65535 fits exactly as
        // 0xFFFF0000.
        Assert.Equal(overflow, Module1.AtlMultiply(&result, 65536, 65536));
        Assert.Equal(7u, result);
        Assert.Equal(0, Module1.AtlMultiply(&result, 65536, 65535));
        Assert.Equal(0xFFFF0000u, result);
        Assert.Equal(overflow, Module1.AtlAdd(&result, uint.MaxValue, 1));
        Assert.Equal(0xFFFF0000u, result);
        Assert.Equal(0, Module1.AtlAdd(&result, uint.MaxValue - 1, 1));
        Assert.Equal(uint.MaxValue, result);
        // AtlAddInt fails at both ends of int's range and accepts mixed signs, as -1 + 5 = 4
        // shows.
        Assert.Equal(overflow, Module1.AtlAddInt(&sum, int.MaxValue, 1));
        Assert.Equal(7, sum);
        Assert.Equal(0, Module1.AtlAddInt(&sum, int.MaxValue - 1, 1));
        Assert.Equal(int.MaxValue, sum);
        Assert.Equal(0, Module1.AtlAddInt(&sum, -1, 5));
        Assert.Equal(4, sum);
        Assert.Equal(overflow, Module1.AtlAddInt(&sum, int.MinValue, -1));
        Assert.Equal(4, sum);
        Assert.Equal(16, Module1.AlignUp(16, 8));
        // AlignUp leaves a multiple of 8 as it is and rounds 17 up to 24.
        Assert.Equal(24, Module1.AlignUp(17, 8));
    }

    [Fact]
    public void CrtErrorCodesMapToExceptionsOrReturn()
    {
        // Codes 0 and 80 come back unchanged; 12 throws a memory exception, and 22, 34 and 1 throw
        // an invalid-argument exception.
        Assert.Equal(0, Module1.AfxCrtErrorCheck(0));
        Assert.Equal(80, Module1.AfxCrtErrorCheck(80));
        Assert.Equal("CMemoryException", Assert.Throws<NativeException>(() => Module1.AfxCrtErrorCheck(12)).Kind);
        foreach (int code in new[] { 22, 34, 1 })
        {
            Assert.Equal("CInvalidArgException", Assert.Throws<NativeException>(() => Module1.AfxCrtErrorCheck(code)).Kind);
        }
    }
}
