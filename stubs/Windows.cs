// Stand-in for the Windows API (user32, gdi32, kernel32, oleaut32) that the plug-in calls: a table of
// windows by handle, a message queue per thread, timers, drawing surfaces on libgdiplus, and the
// kernel objects (critical sections, heaps, threads) the code uses. Called members only.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HWND__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HDC__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HINSTANCE__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HBRUSH__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HKEY__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HRSRC__ { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct tagRECT { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct tagMSG { }
[StructLayout(LayoutKind.Sequential, Size = 60)] internal struct tagTEXTMETRICW { }
[StructLayout(LayoutKind.Sequential, Size = 92)] internal struct tagLOGFONTW { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct tagVARIANT { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _SECURITY_ATTRIBUTES { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _RTL_CRITICAL_SECTION { }
[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct tagDRAWITEMSTRUCT { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct tagMEASUREITEMSTRUCT { }

internal unsafe partial class Module1
{
    /// <summary>What Windows keeps for a window. Style bits hold WS_DISABLED (0x08000000).</summary>
    internal sealed class Window
    {
        internal string Class;
        internal int Style, ExStyle, Id, Width, Height, ThreadId;
        internal HWND__* Parent;
        internal CWnd* Object;
        internal CWnd* TemporaryObject;
        internal bool Invalid, ToolTips;
        internal int? DialogResult;
        /// <summary>Messages being handled by the window's CWnd; the same message sent again meanwhile goes to the class's procedure.</summary>
        internal readonly HashSet<uint> Busy = new HashSet<uint>();
        /// <summary>A standard control's state, by the message that sets it.</summary>
        internal readonly Dictionary<uint, int> State = new Dictionary<uint, int>();
        internal void* Surface;
    }

    /// <summary>A GDI object: a bitmap (Surface), a solid brush or pen (Color), or a font (its LOGFONTW).</summary>
    internal sealed class GdiObject
    {
        internal int Kind;
        internal uint Color;
        internal void* Surface;
        internal int Width, Height;
        internal byte[] LogFont;
    }

    /// <summary>A device context: it draws on its window's surface or on the bitmap selected into it.</summary>
    internal sealed class DeviceContext
    {
        internal Window Window;
        internal void* Graphics;
        internal readonly Dictionary<int, IntPtr> Selected = new Dictionary<int, IntPtr>();
        internal uint BrushColor = 0xFFFFFF;
        internal CDC* Temporary;
    }

    internal sealed class Timer
    {
        internal HWND__* Window;
        internal uint Id, Interval;
        internal int ThreadId;
        internal DateTime Due;
    }

    internal const int GdiBitmap = 7, GdiBrush = 2, GdiPen = 1, GdiFont = 6;
    internal static readonly object s_user = new object();
    internal static readonly Dictionary<IntPtr, Window> s_windows = new Dictionary<IntPtr, Window>();
    internal static readonly Dictionary<IntPtr, GdiObject> s_gdiObjects = new Dictionary<IntPtr, GdiObject>();
    internal static readonly Dictionary<IntPtr, DeviceContext> s_dcs = new Dictionary<IntPtr, DeviceContext>();
    internal static readonly Dictionary<IntPtr, Thread> s_threads = new Dictionary<IntPtr, Thread>();
    internal static readonly Dictionary<int, Queue<tagMSG>> s_queues = new Dictionary<int, Queue<tagMSG>>();
    internal static readonly List<Timer> s_timers = new List<Timer>();
    internal static readonly Dictionary<IntPtr, uint> s_heapBlocks = new Dictionary<IntPtr, uint>();
    private static int s_nextHandle = 0x1000;
    private static HWND__* s_foreground, s_focus, s_capture;
    [ThreadStatic] private static uint s_lastError;

    internal static IntPtr NewHandle()
    {
        return (IntPtr)Interlocked.Add(ref s_nextHandle, 4);
    }

    internal static Window FindWindow(HWND__* hwnd)
    {
        lock (s_user)
        {
            Window window;
            return s_windows.TryGetValue((IntPtr)hwnd, out window) ? window : null;
        }
    }

    /// <summary>Makes a window of the given class; its client area is width by height.</summary>
    internal static HWND__* CreateWindowExW(int exStyle, string className, int style, int width, int height, HWND__* parent, int id)
    {
        IntPtr handle = NewHandle();
        lock (s_user)
        {
            s_windows[handle] = new Window { Class = className, Style = style, ExStyle = exStyle, Width = width, Height = height, Parent = parent, Id = id, ThreadId = Thread.CurrentThread.ManagedThreadId };
        }
        return (HWND__*)handle;
    }

    /// <summary>Destroys the window and its children; the attached CWnd loses its handle.</summary>
    internal static int DestroyWindow(HWND__* hwnd)
    {
        lock (s_user)
        {
            Window window = FindWindow(hwnd);
            if (window == null)
            {
                return 0;
            }
            foreach (KeyValuePair<IntPtr, Window> child in new List<KeyValuePair<IntPtr, Window>>(s_windows))
            {
                if (child.Value.Parent == hwnd)
                {
                    DestroyWindow((HWND__*)child.Key);
                }
            }
            // No message reaches the window or its children here; unlike Windows, which sends
            // WM_DESTROY and WM_NCDESTROY, this stub only drops the windows, their timers and
            // their surfaces.
            s_windows.Remove((IntPtr)hwnd);
            s_timers.RemoveAll(t => t.Window == hwnd);
            if (window.Object != null)
            {
                *(HWND__**)((byte*)window.Object + 32) = null;
            }
            if (window.Surface != null)
            {
                GdipDisposeImage(window.Surface);
            }
            return 1;
        }
    }

    internal static HWND__* GetDlgItem(HWND__* dialog, int id)
    {
        lock (s_user)
        {
            foreach (KeyValuePair<IntPtr, Window> child in s_windows)
            {
                if (child.Value.Parent == dialog && child.Value.Id == id)
                {
                    return (HWND__*)child.Key;
                }
            }
            return null;
        }
    }

    internal static int IsWindow(HWND__* hwnd)
    {
        return FindWindow(hwnd) != null ? 1 : 0;
    }

    /// <summary>Index -16 is the style, -20 the extended style, -12 the control id.</summary>
    internal static int GetWindowLongW(HWND__* hwnd, int index)
    {
        Window window = FindWindow(hwnd);
        if (window == null)
        {
            s_lastError = 1400;
            return 0;
        }
        // Any other index gives 0 here without setting the last error. Windows answers the other
        // GWL_ indices, such as GWL_USERDATA (-21), and fails an invalid index with
        // ERROR_INVALID_INDEX.
        return index == -16 ? window.Style : index == -20 ? window.ExStyle : index == -12 ? window.Id : 0;
    }

    internal static int IsIconic(HWND__* hwnd)
    {
        return (GetWindowLongW(hwnd, -16) & 0x20000000) != 0 ? 1 : 0;
    }

    /// <summary>Returns nonzero when the window was disabled before, as Windows does, and sends WM_ENABLE on a change.</summary>
    internal static int EnableWindow(HWND__* hwnd, int enable)
    {
        Window window = FindWindow(hwnd);
        if (window == null)
        {
            return 0;
        }
        int wasDisabled = (window.Style & 0x08000000) != 0 ? 1 : 0;
        window.Style = enable != 0 ? window.Style & ~0x08000000 : window.Style | 0x08000000;
        if (wasDisabled != (enable != 0 ? 0 : 1))
        {
            SendMessageW(hwnd, 10u, (uint)(enable != 0 ? 1 : 0), 0);
        }
        return wasDisabled;
    }

    internal static int GetClientRect(HWND__* hwnd, tagRECT* rect)
    {
        Window window = FindWindow(hwnd);
        if (window == null)
        {
            return 0;
        }
        int* r = (int*)rect;
        r[0] = 0;
        r[1] = 0;
        r[2] = window.Width;
        r[3] = window.Height;
        return 1;
    }

    internal static int InflateRect(tagRECT* rect, int dx, int dy)
    {
        int* r = (int*)rect;
        r[0] -= dx;
        r[1] -= dy;
        r[2] += dx;
        r[3] += dy;
        return 1;
    }

    internal static int InvalidateRect(HWND__* hwnd, tagRECT* rect, int erase)
    {
        Window window = FindWindow(hwnd);
        if (window == null)
        {
            return 0;
        }
        // Only a flag is set, and rect and erase are ignored. No WM_PAINT comes of it, since
        // PeekMessage here never makes one, while Windows generates WM_PAINT for a window with an
        // invalid region.
        window.Invalid = true;
        return 1;
    }

    internal static HWND__* GetFocus()
    {
        // One focus is kept for the whole process here, whereas Windows answers only for the
        // calling thread's input queue.
        return s_focus;
    }

    internal static HWND__* SetFocus(HWND__* hwnd)
    {
        // Any handle is taken, even null or a destroyed window, and no WM_KILLFOCUS or WM_SETFOCUS
        // is sent; Windows sends both and checks the handle.
        HWND__* previous = s_focus;
        s_focus = hwnd;
        return previous;
    }

    internal static HWND__* GetForegroundWindow()
    {
        return s_foreground;
    }

    internal static uint GetWindowThreadProcessId(HWND__* hwnd, uint* processId)
    {
        Window window = FindWindow(hwnd);
        if (processId != null)
        {
            *processId = window != null ? (uint)System.Diagnostics.Process.GetCurrentProcess().Id : 0u;
        }
        return window != null ? (uint)window.ThreadId : 0u;
    }

    /// <summary>Threads of this process share one input state here, so attaching succeeds for any two threads that have windows.</summary>
    internal static int AttachThreadInput(uint attach, uint attachTo, int doAttach)
    {
        return attach != 0 && attachTo != 0 && attach != attachTo ? 1 : 0;
    }

    internal static int BringWindowToTop(HWND__* hwnd)
    {
        if (FindWindow(hwnd) == null)
        {
            return 0;
        }
        s_foreground = hwnd;
        return 1;
    }

    internal static int ReleaseCapture()
    {
        // No WM_CAPTURECHANGED is sent to the window losing capture here, unlike Windows.
        s_capture = null;
        return 1;
    }

    internal static HWND__* SetCapture(HWND__* hwnd)
    {
        HWND__* previous = s_capture;
        s_capture = hwnd;
        return previous;
    }

    internal static HWND__* GetCapture()
    {
        return s_capture;
    }

    /// <summary>Delivers at once, on the calling thread, to the window's CWnd (as MFC routes it) or to its class's procedure.</summary>
    internal static int SendMessageW(HWND__* hwnd, uint message, uint wParam, int lParam)
    {
        lock (s_user)
        {
            Window window = FindWindow(hwnd);
            return window == null ? 0 : AfxWndProc(hwnd, window, message, wParam, lParam);
        }
    }

    internal static int SendMessageW(HWND__* hwnd, uint message, uint wParam, tagRECT* lParam)
    {
        return SendMessageW(hwnd, message, wParam, (int)lParam);
    }

    internal static int SendMessageW(HWND__* hwnd, uint message, uint wParam, tagMSG* lParam)
    {
        return SendMessageW(hwnd, message, wParam, (int)lParam);
    }

    /// <summary>Queues the message for the thread that made the window.</summary>
    internal static int PostMessageW(HWND__* hwnd, uint message, uint wParam, int lParam)
    {
        Window window = FindWindow(hwnd);
        // A null hwnd fails here, whereas Windows posts it to the calling thread's queue as a
        // thread message.
        if (window == null)
        {
            s_lastError = 1400;
            return 0;
        }
        tagMSG msg;
        int* m = (int*)&msg;
        m[0] = (int)hwnd;
        m[1] = (int)message;
        m[2] = (int)wParam;
        m[3] = lParam;
        lock (s_user)
        {
            Queue(window.ThreadId).Enqueue(msg);
            Monitor.PulseAll(s_user);
        }
        return 1;
    }

    private static Queue<tagMSG> Queue(int threadId)
    {
        Queue<tagMSG> queue;
        if (!s_queues.TryGetValue(threadId, out queue))
        {
            queue = s_queues[threadId] = new Queue<tagMSG>();
        }
        return queue;
    }

    internal static uint SetTimer(HWND__* hwnd, uint id, uint interval, void* timerProc)
    {
        Window window = FindWindow(hwnd);
        if (window == null)
        {
            return 0;
        }
        // timerProc is ignored: the WM_TIMER built by PeekMessage carries 0 in lParam. Windows
        // passes the TimerProc there and DispatchMessage calls it.
        lock (s_user)
        {
            KillTimer(hwnd, id);
            s_timers.Add(new Timer { Window = hwnd, Id = id, Interval = interval, ThreadId = window.ThreadId, Due = DateTime.UtcNow.AddMilliseconds(interval) });
        }
        return id;
    }

    internal static int KillTimer(HWND__* hwnd, uint id)
    {
        lock (s_user)
        {
            return s_timers.RemoveAll(t => t.Window == hwnd && t.Id == id) > 0 ? 1 : 0;
        }
    }

    /// <summary>
    /// Takes this thread's next message, or a WM_TIMER of one of its windows that is due, waiting
    /// up to the given time. Returns false when nothing came.
    /// </summary>
    internal static bool PeekMessage(tagMSG* msg, int waitMilliseconds)
    {
        int thread = Thread.CurrentThread.ManagedThreadId;
        DateTime until = DateTime.UtcNow.AddMilliseconds(waitMilliseconds);
        lock (s_user)
        {
            while (true)
            {
                Queue<tagMSG> queue = Queue(thread);
                if (queue.Count > 0)
                {
                    *msg = queue.Dequeue();
                    return true;
                }
                DateTime now = DateTime.UtcNow;
                foreach (Timer timer in s_timers)
                {
                    if (timer.ThreadId == thread && timer.Due <= now)
                    {
                        timer.Due = now.AddMilliseconds(timer.Interval);
                        // Only hwnd, message, wParam and lParam are written; the time and point
                        // fields keep what the caller had there, where Windows fills them.
                        int* m = (int*)msg;
                        m[0] = (int)timer.Window;
                        m[1] = 0x113;
                        m[2] = (int)timer.Id;
                        m[3] = 0;
                        return true;
                    }
                }
                if (now >= until)
                {
                    return false;
                }
                Monitor.Wait(s_user, TimeSpan.FromMilliseconds(Math.Min(10, (until - now).TotalMilliseconds)));
            }
        }
    }

    /// <summary>The procedure of the standard controls: each keeps its state in its window.</summary>
    internal static int DefWindowProc(HWND__* hwnd, Window window, uint message, uint wParam, int lParam)
    {
        int previous;
        window.State.TryGetValue(message, out previous);
        switch (message)
        {
        case 1026u: // PBM_SETPOS: kept within the bar's range, 0 to 100
            window.State[message] = Math.Max(0, Math.Min(100, (int)wParam));
            return previous;
        case 1033u: // PBM_SETBARCOLOR
        case 48u: // WM_SETFONT
            window.State[message] = message == 1033u ? lParam : (int)wParam;
            return previous;
        case 1034u: // PBM_SETMARQUEE: on or off, and the interval in 1035
            window.State[message] = (int)wParam;
            window.State[1035u] = lParam;
            return 1;
        case 241u: // BM_SETCHECK
            window.State[241u] = (int)wParam;
            return 0;
        case 240u: // BM_GETCHECK
            window.State.TryGetValue(241u, out previous);
            return previous;
        case 327u: // CB_GETCURSEL: CB_ERR (-1) until an item is selected
            return window.State.TryGetValue(334u, out previous) ? previous : -1;
        case 178u: // EM_GETRECT: the formatting rectangle is the client area
            GetClientRect(hwnd, (tagRECT*)lParam);
            return 0;
        case 1031u: // TTM_RELAYEVENT: the tool tip keeps the last message relayed to it
            window.State[1031u] = ((int*)lParam)[1];
            return 0;
        case 16u: // WM_CLOSE: a dialog closes as with Cancel
            // A window of another class keeps living and gets 0, whereas DefWindowProc in Windows
            // destroys it on WM_CLOSE. Messages outside this switch also just return 0 with
            // nothing done.
            return window.Class == "#32770" ? SendMessageW(hwnd, 273u, 2u, 0) : 0;
        }
        return 0;
    }

    internal static uint GetLastError()
    {
        return s_lastError;
    }
}

/// <summary>gdi32: device contexts draw on libgdiplus bitmaps, one per window and one per bitmap object.</summary>
internal unsafe partial class Module1
{
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipCreateBitmapFromScan0(int width, int height, int stride, int format, byte* scan0, void** bitmap);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipGetImageGraphicsContext(void* image, void** graphics);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipGraphicsClear(void* graphics, uint color);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipSetCompositingMode(void* graphics, int mode);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipCreateSolidFill(uint color, void** brush);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipDeleteBrush(void* brush);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipCreatePen1(uint color, float width, Gdiplus.Unit unit, void** pen);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipDeletePen(void* pen);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipSetPenDashStyle(void* pen, int style);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipDrawRectangleI(void* graphics, void* pen, int x, int y, int width, int height);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipDrawImageRectRectI(void* graphics, void* image, int x, int y, int width, int height, int sx, int sy, int sw, int sh, Gdiplus.Unit unit, void* attributes, void* callback, void* data);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipBitmapGetPixel(void* bitmap, int x, int y, uint* color);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipDisposeImage(void* image);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipGetGenericFontFamilySansSerif(void** family);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipCreateFont(void* family, float size, int style, Gdiplus.Unit unit, void** font);
    [DllImport("gdiplus")] private static extern Gdiplus.Status GdipDrawString(void* graphics, char* text, int length, void* font, float* layout, void* format, void* brush);
    [DllImport("gdiplus", CharSet = CharSet.Unicode)] private static extern Gdiplus.Status GdipSaveImageToFile(void* image, string file, ref Guid encoder, void* parameters);

    private static uint Argb(uint colorref)
    {
        return 0xFF000000u | (colorref & 0xFFu) << 16 | colorref & 0xFF00u | colorref >> 16 & 0xFFu;
    }

    private static void* NewSurface(int width, int height)
    {
        InitGDIPlus();
        void* bitmap;
        void* graphics;
        GdipCreateBitmapFromScan0(Math.Max(width, 1), Math.Max(height, 1), 0, 0x26200A, null, &bitmap);
        GdipGetImageGraphicsContext(bitmap, &graphics);
        GdipGraphicsClear(graphics, 0xFFFFFFFFu);
        GdipDeleteGraphics((Gdiplus.GpGraphics*)graphics);
        return bitmap;
    }

    private static DeviceContext FindDC(HDC__* hdc)
    {
        lock (s_user)
        {
            DeviceContext dc;
            return s_dcs.TryGetValue((IntPtr)hdc, out dc) ? dc : null;
        }
    }

    private static HDC__* NewDC(Window window, void* surface)
    {
        DeviceContext dc = new DeviceContext { Window = window };
        if (surface != null)
        {
            void* graphics;
            GdipGetImageGraphicsContext(surface, &graphics);
            dc.Graphics = graphics;
        }
        IntPtr handle = NewHandle();
        lock (s_user)
        {
            s_dcs[handle] = dc;
        }
        return (HDC__*)handle;
    }

    internal static HDC__* GetDC(HWND__* hwnd)
    {
        Window window = FindWindow(hwnd);
        if (window == null)
        {
            return null;
        }
        if (window.Surface == null)
        {
            window.Surface = NewSurface(window.Width, window.Height);
        }
        return NewDC(window, window.Surface);
    }

    internal static int ReleaseDC(HWND__* hwnd, HDC__* hdc)
    {
        return DeleteDC(hdc);
    }

    internal static HDC__* CreateCompatibleDC(HDC__* hdc)
    {
        // hdc is ignored and the new DC draws on nothing until a bitmap is selected, since Fill
        // and Outline skip a DC without Graphics. Windows gives a memory DC a 1 by 1 monochrome
        // bitmap to begin with.
        return NewDC(null, null);
    }

    internal static int DeleteDC(HDC__* hdc)
    {
        DeviceContext dc = FindDC(hdc);
        if (dc == null)
        {
            return 0;
        }
        if (dc.Graphics != null)
        {
            GdipDeleteGraphics((Gdiplus.GpGraphics*)dc.Graphics);
        }
        if (dc.Temporary != null)
        {
            Marshal.FreeHGlobal((IntPtr)dc.Temporary);
        }
        lock (s_user)
        {
            s_dcs.Remove((IntPtr)hdc);
        }
        return 1;
    }

    private static GdiObject FindObject(void* handle)
    {
        lock (s_user)
        {
            GdiObject gdiObject;
            return s_gdiObjects.TryGetValue((IntPtr)handle, out gdiObject) ? gdiObject : null;
        }
    }

    private static void* NewObject(GdiObject gdiObject)
    {
        IntPtr handle = NewHandle();
        lock (s_user)
        {
            s_gdiObjects[handle] = gdiObject;
        }
        return (void*)handle;
    }

    internal static HBITMAP__* CreateCompatibleBitmap(HDC__* hdc, int width, int height)
    {
        return (HBITMAP__*)NewObject(new GdiObject { Kind = GdiBitmap, Width = width, Height = height, Surface = NewSurface(width, height) });
    }

    internal static HFONT__* CreateFontIndirectW(tagLOGFONTW* logFont)
    {
        byte[] copy = new byte[92];
        Marshal.Copy((IntPtr)logFont, copy, 0, 92);
        return (HFONT__*)NewObject(new GdiObject { Kind = GdiFont, LogFont = copy });
    }

    private static readonly Dictionary<int, IntPtr> s_stockObjects = new Dictionary<int, IntPtr>();

    /// <summary>
    /// Brushes 0 to 5 (white, light gray, gray, dark gray, black, null), pens 6 to 8 (white, black,
    /// null), DC_BRUSH 18 and the fonts between.
    /// </summary>
    internal static void* GetStockObject(int index)
    {
        lock (s_user)
        {
            IntPtr handle;
            if (!s_stockObjects.TryGetValue(index, out handle))
            {
                uint[] colors = { 0xFFFFFF, 0xC0C0C0, 0x808080, 0x404040, 0, uint.MaxValue, 0xFFFFFF, 0, uint.MaxValue };
                // Every index above 8 other than 18 becomes an empty font, so DC_PEN (19) is a
                // font here, where Windows gives a pen. Such fonts have a zero height, which
                // TextHeight reads as 16.
                GdiObject stock = index <= 5 || index == 18 ? new GdiObject { Kind = GdiBrush, Color = index == 18 ? 0xFF000000u : colors[index] }
                    : index <= 8 ? new GdiObject { Kind = GdiPen, Color = colors[index] }
                    : new GdiObject { Kind = GdiFont, LogFont = new byte[92] };
                handle = s_stockObjects[index] = (IntPtr)NewObject(stock);
            }
            return (void*)handle;
        }
    }

    /// <summary>Returns the object of the same kind selected before; a bitmap becomes the DC's surface.</summary>
    internal static void* SelectObject(HDC__* hdc, void* handle)
    {
        DeviceContext dc = FindDC(hdc);
        GdiObject gdiObject = FindObject(handle);
        if (dc == null || gdiObject == null)
        {
            return null;
        }
        IntPtr previous;
        dc.Selected.TryGetValue(gdiObject.Kind, out previous);
        dc.Selected[gdiObject.Kind] = (IntPtr)handle;
        if (gdiObject.Kind == GdiBitmap)
        {
            if (dc.Graphics != null)
            {
                GdipDeleteGraphics((Gdiplus.GpGraphics*)dc.Graphics);
            }
            void* graphics;
            GdipGetImageGraphicsContext(gdiObject.Surface, &graphics);
            dc.Graphics = graphics;
        }
        // On a DC's first selection of a kind this returns null, where Windows returns the default
        // object a new DC holds, such as the white brush, the black pen or the system font.
        return (void*)previous;
    }

    private static GdiObject Selected(DeviceContext dc, int kind)
    {
        IntPtr handle;
        return dc.Selected.TryGetValue(kind, out handle) ? FindObject((void*)handle) : null;
    }

    /// <summary>The selected brush's colour: DC_BRUSH gives the DC's brush colour, none selected is white, uint.MaxValue is the null brush.</summary>
    private static uint BrushColor(DeviceContext dc)
    {
        GdiObject brush = Selected(dc, GdiBrush);
        return brush == null ? 0xFFFFFFu : brush.Color == 0xFF000000u ? dc.BrushColor : brush.Color;
    }

    private static void Fill(DeviceContext dc, uint colorref, int x, int y, int width, int height)
    {
        if (dc.Graphics == null || colorref == uint.MaxValue)
        {
            return;
        }
        void* brush;
        GdipCreateSolidFill(Argb(colorref), &brush);
        GdipFillRectangleI((Gdiplus.GpGraphics*)dc.Graphics, (Gdiplus.GpBrush*)brush, x, y, width, height);
        GdipDeleteBrush(brush);
    }

    private static void Outline(DeviceContext dc, uint colorref, int dashStyle, int left, int top, int right, int bottom)
    {
        if (dc.Graphics == null || colorref == uint.MaxValue)
        {
            return;
        }
        void* pen;
        GdipCreatePen1(Argb(colorref), 1f, Gdiplus.Unit.UnitPixel, &pen);
        GdipSetPenDashStyle(pen, dashStyle);
        GdipDrawRectangleI(dc.Graphics, pen, left, top, right - left - 1, bottom - top - 1);
        GdipDeletePen(pen);
    }

    /// <summary>The bitmap the DC draws on: its window's surface, or the bitmap selected into it.</summary>
    private static void* Surface(DeviceContext dc)
    {
        return dc == null ? null : dc.Window != null ? dc.Window.Surface : Selected(dc, GdiBitmap)?.Surface;
    }

    internal static uint SetDCBrushColor(HDC__* hdc, uint color)
    {
        DeviceContext dc = FindDC(hdc);
        if (dc == null)
        {
            return uint.MaxValue;
        }
        uint previous = dc.BrushColor;
        dc.BrushColor = color;
        return previous;
    }

    /// <summary>PATCOPY (0xF00021) paints the selected brush, BLACKNESS (0x42) and WHITENESS (0xFF0062) their colour.</summary>
    internal static int PatBlt(HDC__* hdc, int x, int y, int width, int height, uint rop)
    {
        DeviceContext dc = FindDC(hdc);
        if (dc == null || rop != 0xF00021u && rop != 0x42u && rop != 0xFF0062u)
        {
            return 0;
        }
        Fill(dc, rop == 0x42u ? 0u : rop == 0xFF0062u ? 0xFFFFFFu : BrushColor(dc), x, y, width, height);
        return 1;
    }

    /// <summary>Fills with the selected brush and outlines with the selected pen (black when none is).</summary>
    internal static int Rectangle(HDC__* hdc, int left, int top, int right, int bottom)
    {
        DeviceContext dc = FindDC(hdc);
        if (dc == null)
        {
            return 0;
        }
        GdiObject pen = Selected(dc, GdiPen);
        Fill(dc, BrushColor(dc), left, top, right - left, bottom - top);
        Outline(dc, pen == null ? 0u : pen.Color, 0, left, top, right, bottom);
        return 1;
    }

    internal static int DrawFocusRect(HDC__* hdc, tagRECT* rect)
    {
        DeviceContext dc = FindDC(hdc);
        if (dc == null)
        {
            return 0;
        }
        int* r = (int*)rect;
        // The focus rectangle is drawn as a plain black dotted line, so drawing it twice does not
        // remove it. Windows draws it with XOR, so a second call erases it.
        Outline(dc, 0u, 2, r[0], r[1], r[2], r[3]);
        return 1;
    }

    /// <summary>Only SRCCOPY (0xCC0020): the source's pixels replace the destination's.</summary>
    internal static int BitBlt(HDC__* hdc, int x, int y, int width, int height, HDC__* source, int sourceX, int sourceY, uint rop)
    {
        DeviceContext dc = FindDC(hdc);
        DeviceContext from = FindDC(source);
        void* surface = Surface(from);
        if (dc == null || dc.Graphics == null || surface == null || rop != 0xCC0020u)
        {
            return 0;
        }
        GdipSetCompositingMode(dc.Graphics, 1);
        GdipDrawImageRectRectI(dc.Graphics, surface, x, y, width, height, sourceX, sourceY, width, height, Gdiplus.Unit.UnitPixel, null, null, null);
        GdipSetCompositingMode(dc.Graphics, 0);
        return 1;
    }

    /// <summary>ETO_OPAQUE (2) fills the rectangle white first; the text is drawn in black in the selected font's height.</summary>
    internal static int ExtTextOutW(HDC__* hdc, int x, int y, uint options, tagRECT* rect, char* text, uint count, int* dx)
    {
        DeviceContext dc = FindDC(hdc);
        if (dc == null)
        {
            return 0;
        }
        int* r = (int*)rect;
        if ((options & 2u) != 0 && rect != null)
        {
            Fill(dc, 0xFFFFFFu, r[0], r[1], r[2] - r[0], r[3] - r[1]);
        }
        void* family;
        void* font;
        void* brush;
        float* layout = stackalloc float[] { x, y, 0f, 0f };
        if (dc.Graphics != null && count != 0 && GdipGetGenericFontFamilySansSerif(&family) == Gdiplus.Status.Ok)
        {
            // dx spacing, ETO_CLIPPED, and the font's face and weight are ignored here. The
            // colours are fixed: text is always black, and ETO_OPAQUE always fills white. Windows
            // uses the DC's text and background colours instead, which are black and white only by
            // default.
            GdipCreateFont(family, TextHeight(dc) * 3 / 4, 0, Gdiplus.Unit.UnitPixel, &font);
            GdipCreateSolidFill(0xFF000000u, &brush);
            GdipDrawString(dc.Graphics, text, (int)count, font, layout, null, brush);
            GdipDeleteBrush(brush);
            GdipDeleteFont((Gdiplus.GpFont*)font);
            GdipDeleteFontFamily((Gdiplus.GpFontFamily*)family);
        }
        return 1;
    }

    /// <summary>The selected font's height in pixels (lfHeight, either sign), 16 when it has none.</summary>
    private static int TextHeight(DeviceContext dc)
    {
        GdiObject font = Selected(dc, GdiFont);
        int height = font == null ? 0 : Math.Abs(BitConverter.ToInt32(font.LogFont, 0));
        return height == 0 ? 16 : height;
    }

    /// <summary>Height +0, ascent +4, descent +8, average width +20, maximum width +24, weight +28.</summary>
    internal static int GetTextMetricsW(HDC__* hdc, tagTEXTMETRICW* metrics)
    {
        DeviceContext dc = FindDC(hdc);
        if (dc == null)
        {
            return 0;
        }
        int height = TextHeight(dc);
        GdiObject font = Selected(dc, GdiFont);
        int weight = font == null ? 0 : BitConverter.ToInt32(font.LogFont, 16);
        int* m = (int*)metrics;
        for (int i = 0; i < 15; i++)
        {
            m[i] = 0;
        }
        m[0] = height;
        m[1] = height * 4 / 5;
        m[2] = height - m[1];
        m[5] = height / 2;
        m[6] = height;
        m[7] = weight == 0 ? 400 : weight;
        return 1;
    }

    /// <summary>A bitmap answers a BITMAP (24 bytes), a font its LOGFONTW (92 bytes); a null buffer asks for the size.</summary>
    internal static int GetObjectW(void* handle, int size, void* buffer)
    {
        GdiObject gdiObject = FindObject(handle);
        if (gdiObject == null || gdiObject.Kind != GdiBitmap && gdiObject.Kind != GdiFont)
        {
            return 0;
        }
        int needed = gdiObject.Kind == GdiBitmap ? 24 : 92;
        if (buffer == null)
        {
            return needed;
        }
        int written = Math.Min(size, needed);
        byte[] image = gdiObject.LogFont ?? new byte[24];
        if (gdiObject.Kind == GdiBitmap)
        {
            BitConverter.GetBytes(gdiObject.Width).CopyTo(image, 4);
            BitConverter.GetBytes(gdiObject.Height).CopyTo(image, 8);
            BitConverter.GetBytes(gdiObject.Width * 4).CopyTo(image, 12);
            image[16] = 1;
            image[18] = 32;
        }
        Marshal.Copy(image, 0, (IntPtr)buffer, written);
        return written;
    }

    /// <summary>The COLORREF of a pixel of the DC's surface.</summary>
    internal static uint GetPixel(HDC__* hdc, int x, int y)
    {
        DeviceContext dc = FindDC(hdc);
        void* surface = Surface(dc);
        uint argb;
        if (surface == null || GdipBitmapGetPixel(surface, x, y, &argb) != Gdiplus.Status.Ok)
        {
            return uint.MaxValue;
        }
        return Argb(argb) & 0xFFFFFFu;
    }

    /// <summary>Saves what was drawn on the window as a PNG file, so that it can be looked at.</summary>
    internal static bool SaveWindowSurface(HWND__* hwnd, string path)
    {
        Window window = FindWindow(hwnd);
        Guid png = new Guid("557CF406-1A04-11D3-9A73-0000F81EF32E");
        return window != null && window.Surface != null && GdipSaveImageToFile(window.Surface, path, ref png, null) == Gdiplus.Status.Ok;
    }
}

[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HBITMAP__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HFONT__ { }

/// <summary>kernel32: critical sections, the process heap, directories, threads, resources and exceptions.</summary>
internal unsafe partial class Module1
{
    /// <summary>The section's first 4 bytes hold the handle of the lock object behind it.</summary>
    internal static int InitializeCriticalSectionAndSpinCount(_RTL_CRITICAL_SECTION* section, uint spinCount)
    {
        *(IntPtr*)section = GCHandle.ToIntPtr(GCHandle.Alloc(new object()));
        return 1;
    }

    /// <summary>InitializeCriticalSectionEx.</summary>
    internal static int InitializeCriticalSectionEx(_RTL_CRITICAL_SECTION* section, uint spinCount, uint flags)
    {
        return InitializeCriticalSectionAndSpinCount(section, spinCount);
    }

    internal static void EnterCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        Monitor.Enter(GCHandle.FromIntPtr(*(IntPtr*)section).Target);
    }

    internal static void LeaveCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        Monitor.Exit(GCHandle.FromIntPtr(*(IntPtr*)section).Target);
    }

    internal static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        if (*(IntPtr*)section != IntPtr.Zero)
        {
            GCHandle.FromIntPtr(*(IntPtr*)section).Free();
            *(IntPtr*)section = IntPtr.Zero;
        }
    }

    internal static int InterlockedIncrement(int* addend)
    {
        return Interlocked.Increment(ref *addend);
    }

    /// <summary>Every heap handle is the one process heap here; HEAP_ZERO_MEMORY (8) zeroes the block.</summary>
    internal static void* HeapAlloc(void* heap, uint flags, uint size)
    {
        // The heap handle and every flag but HEAP_ZERO_MEMORY are ignored. When memory runs out,
        // AllocHGlobal throws OutOfMemoryException, where HeapAlloc without
        // HEAP_GENERATE_EXCEPTIONS returns null.
        IntPtr block = Marshal.AllocHGlobal((int)Math.Max(size, 1u));
        for (uint i = 0; (flags & 8u) != 0 && i < size; i++)
        {
            ((byte*)block)[i] = 0;
        }
        lock (s_heapBlocks)
        {
            s_heapBlocks[block] = size;
        }
        return (void*)block;
    }

    internal static int HeapFree(void* heap, uint flags, void* block)
    {
        lock (s_heapBlocks)
        {
            if (!s_heapBlocks.Remove((IntPtr)block))
            {
                return 0;
            }
        }
        Marshal.FreeHGlobal((IntPtr)block);
        return 1;
    }

    /// <summary>The size asked for, or uint.MaxValue for a pointer that is no block of the heap.</summary>
    internal static uint HeapSize(void* heap, uint flags, void* block)
    {
        lock (s_heapBlocks)
        {
            uint size;
            return s_heapBlocks.TryGetValue((IntPtr)block, out size) ? size : uint.MaxValue;
        }
    }

    /// <summary>Fails with ERROR_ALREADY_EXISTS (183) or ERROR_PATH_NOT_FOUND (3) as Windows does.</summary>
    internal static int CreateDirectoryW(char* path, _SECURITY_ATTRIBUTES* securityAttributes)
    {
        string name = new string(path);
        if (System.IO.Directory.Exists(name) || System.IO.File.Exists(name))
        {
            s_lastError = 183;
            return 0;
        }
        string parent = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(name).TrimEnd('/', '\\'));
        if (parent != null && !System.IO.Directory.Exists(parent))
        {
            s_lastError = 3;
            return 0;
        }
        System.IO.Directory.CreateDirectory(name);
        return 1;
    }

    internal static void RaiseException(uint code, uint flags, uint argumentCount, uint* arguments)
    {
        throw new NativeException("SEH", (int)code);
    }

    /// <summary>CREATE_SUSPENDED (4) leaves the thread waiting for ResumeThread; ended runs when start has returned.</summary>
    internal static void* CreateThread(delegate*<void*, uint> start, void* parameter, uint flags, Action ended)
    {
        // start's return value is dropped, so no exit code is kept, whereas Windows keeps it for
        // GetExitCodeThread.
        Thread thread = new Thread(() => { start(parameter); ended(); }) { IsBackground = true };
        IntPtr handle = NewHandle();
        lock (s_threads)
        {
            s_threads[handle] = thread;
        }
        if ((flags & 4u) == 0)
        {
            thread.Start();
        }
        return (void*)handle;
    }

    private static Thread FindThread(void* handle)
    {
        lock (s_threads)
        {
            Thread thread;
            return s_threads.TryGetValue((IntPtr)handle, out thread) ? thread : null;
        }
    }

    /// <summary>Returns the earlier suspend count: 1 for a suspended thread, which then runs, else 0; uint.MaxValue for no thread.</summary>
    internal static uint ResumeThread(void* handle)
    {
        Thread thread = FindThread(handle);
        if (thread == null)
        {
            s_lastError = 6;
            return uint.MaxValue;
        }
        if (thread.ThreadState != ThreadState.Unstarted && thread.ThreadState != (ThreadState.Unstarted | ThreadState.Background))
        {
            return 0;
        }
        thread.Start();
        return 1;
    }

    /// <summary>WAIT_OBJECT_0 (0) once the thread has ended, WAIT_TIMEOUT (258), or WAIT_FAILED for no thread.</summary>
    internal static uint WaitForSingleObject(void* handle, uint milliseconds)
    {
        Thread thread = FindThread(handle);
        if (thread == null)
        {
            s_lastError = 6;
            return uint.MaxValue;
        }
        return thread.Join(milliseconds == uint.MaxValue ? -1 : (int)milliseconds) ? 0u : 258u;
    }

    internal static int CloseHandle(void* handle)
    {
        lock (s_threads)
        {
            // Only thread handles close here; any other handle fails with ERROR_INVALID_HANDLE,
            // while Windows closes any kernel object, such as files, events and mutexes.
            if (s_threads.Remove((IntPtr)handle))
            {
                return 1;
            }
        }
        s_lastError = 6;
        return 0;
    }

    internal static void Sleep(uint milliseconds)
    {
        Thread.Sleep((int)milliseconds);
    }

    private static readonly Dictionary<uint, IntPtr> s_stringBlocks = new Dictionary<uint, IntPtr>();

    /// <summary>
    /// The plug-in module's string table (type 6) in blocks of 16 strings, each a length and its
    /// characters; the block is the resource's image.
    /// </summary>
    internal static HRSRC__* FindResourceExW(HINSTANCE__* instance, ushort type, ushort name, ushort language)
    {
        // language is ignored, and only RT_STRING (6) of this module is found. Any other type
        // fails with ERROR_RESOURCE_TYPE_NOT_FOUND (1813), as Windows gives for a type a module
        // lacks. The pointer returned is the block's data itself, not a handle to pass to
        // LoadResource as in Windows.
        if (instance != AfxGetInstanceHandle() || type != 6)
        {
            s_lastError = 1813;
            return null;
        }
        lock (s_stringBlocks)
        {
            IntPtr block;
            if (!s_stringBlocks.TryGetValue(name, out block))
            {
                List<char> image = new List<char>();
                bool any = false;
                for (uint id = (uint)(name - 1) * 16; id < (uint)name * 16; id++)
                {
                    string text;
                    any |= StringTable.TryGetValue(id, out text);
                    image.Add((char)(text ?? "").Length);
                    image.AddRange(text ?? "");
                }
                if (!any)
                {
                    s_lastError = 1814;
                    return null;
                }
                block = s_stringBlocks[name] = Marshal.AllocHGlobal(image.Count * 2);
                Marshal.Copy(image.ToArray(), 0, block, image.Count);
            }
            return (HRSRC__*)block;
        }
    }

    internal static HRSRC__* FindResourceW(HINSTANCE__* instance, ushort name, ushort type)
    {
        return FindResourceExW(instance, type, name, 0);
    }
}
