// Stand-in for MFC: the classes the plug-in names, with the fields it reads at their offsets, and
// the members it calls. A message for a window whose CWnd is one of the plug-in's classes reaches
// that class's handler through its message map, the way MFC routes it. Called members only.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CObject { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CWnd { }
[StructLayout(LayoutKind.Sequential, Size = 116)] internal struct CDialog { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CComboBox { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CEdit { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CProgressCtrl { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CDC { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CGdiObject { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CBitmap { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CFont { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CPoint { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CRect { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CRuntimeClass { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AFX_MSGMAP { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CDataExchange { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct AFX_MODULE_STATE { }
[StructLayout(LayoutKind.Sequential, Size = 176)] internal struct CWinApp { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CWinThread { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CSyncObject { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct CCriticalSection { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CSingleLock { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CArchive { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CDumpContext { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CPlex { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct __POSITION { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CMFCRestoredTabInfo { }
/// <summary>CList of 32-bit values: head +4, tail +8, count +12, free +16, blocks +20, block size +24.</summary>
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct CList
{
    /// <summary>Next +0, previous +4, data +8.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CNode { }
}

/// <summary>The signatures of message-map handlers, as MFC's AfxSig names them.</summary>
internal enum AfxSig
{
    AfxSig_end,
    /// <summary>void ()</summary>
    AfxSig_vv,
    /// <summary>LRESULT (WPARAM, LPARAM)</summary>
    AfxSig_lwl,
    /// <summary>BOOL (CDC*)</summary>
    AfxSig_bD,
    /// <summary>void (UINT)</summary>
    AfxSig_vw,
    /// <summary>void (UINT, CPoint)</summary>
    AfxSig_vwp,
    /// <summary>UINT ()</summary>
    AfxSig_u_v,
    /// <summary>HBRUSH (CDC*, CWnd*, UINT)</summary>
    AfxSig_hDWw,
    /// <summary>void (MEASUREITEMSTRUCT*)</summary>
    AfxSig_vMEASUREITEM,
}

internal unsafe partial class Module1
{
    /// <summary>The slots of the table at +0 of a plug-in's CWnd; a null slot takes MFC's base behaviour.</summary>
    internal const int VtGetMessageMap = 0, VtOnCommand = 1, VtDoDataExchange = 2, VtPreTranslateMessage = 3, VtPreSubclassWindow = 4, VtOnInitDialog = 5;

    internal static void** AfxVtable(void* getMessageMap, void* onCommand, void* doDataExchange, void* preTranslateMessage, void* preSubclassWindow, void* onInitDialog)
    {
        void** table = (void**)Marshal.AllocHGlobal(6 * sizeof(void*));
        table[VtGetMessageMap] = getMessageMap;
        table[VtOnCommand] = onCommand;
        table[VtDoDataExchange] = doDataExchange;
        table[VtPreTranslateMessage] = preTranslateMessage;
        table[VtPreSubclassWindow] = preSubclassWindow;
        table[VtOnInitDialog] = onInitDialog;
        return table;
    }

    /// <summary>One AFX_MSGMAP_ENTRY: message +0, notification code +4, first and last id +8 and +12, signature +16, handler +20.</summary>
    internal static int[] AfxEntry(uint message, uint code, uint id, AfxSig sig, void* handler)
    {
        return new int[] { (int)message, (int)code, (int)id, (int)id, (int)sig, (int)handler };
    }

    /// <summary>BEGIN_MESSAGE_MAP … END_MESSAGE_MAP: no base map, the entries, then the end entry.</summary>
    internal static AFX_MSGMAP* AfxMessageMap(params int[][] entries)
    {
        int* map = (int*)Marshal.AllocHGlobal(8 + (entries.Length + 1) * 24);
        map[0] = 0;
        map[1] = (int)(map + 2);
        for (int i = 0; i <= entries.Length; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                map[2 + i * 6 + j] = i < entries.Length ? entries[i][j] : 0;
            }
        }
        return (AFX_MSGMAP*)map;
    }

    private static int* FindEntry(CWnd* window, uint message, uint code, uint id)
    {
        void** table = *(void***)window;
        int* entry = (int*)((int*)((delegate*<CWnd*, AFX_MSGMAP*>)table[VtGetMessageMap])(window))[1];
        for (; entry[4] != 0; entry += 6)
        {
            if (entry[0] == (int)message && entry[1] == (int)code && entry[2] <= (int)id && (int)id <= entry[3])
            {
                return entry;
            }
        }
        return null;
    }

    [ThreadStatic] private static HWND__* s_currentWindow;
    [ThreadStatic] private static uint s_currentMessage, s_currentWParam;
    [ThreadStatic] private static int s_currentLParam;

    /// <summary>
    /// MFC's window procedure: a window whose CWnd is one of the plug-in's classes gets WM_COMMAND
    /// through its OnCommand, WM_CTLCOLORxxx as WM_CTLCOLOR, and other messages through its message
    /// map; the rest goes to the window class's procedure.
    /// </summary>
    internal static int AfxWndProc(HWND__* hwnd, Window window, uint message, uint wParam, int lParam)
    {
        CWnd* target = window.Object;
        void** table = target == null ? null : *(void***)target;
        if (table == null || !window.Busy.Add(message))
        {
            return DefWindowProc(hwnd, window, message, wParam, lParam);
        }
        HWND__* savedWindow = s_currentWindow;
        uint savedMessage = s_currentMessage, savedWParam = s_currentWParam;
        int savedLParam = s_currentLParam;
        s_currentWindow = hwnd;
        s_currentMessage = message;
        s_currentWParam = wParam;
        s_currentLParam = lParam;
        try
        {
            if (message == 273u)
            {
                void* onCommand = table[VtOnCommand];
                int handled = onCommand != null ? ((delegate*<CWnd*, uint, int, int>)onCommand)(target, wParam, lParam) : CWndOnCommand(target, wParam, lParam);
                return handled != 0 ? 0 : DefWindowProc(hwnd, window, message, wParam, lParam);
            }
            bool ctlColor = message >= 0x132u && message <= 0x138u;
            int* entry = FindEntry(target, ctlColor ? 0x19u : message, 0u, 0u);
            if (entry == null)
            {
                return DefWindowProc(hwnd, window, message, wParam, lParam);
            }
            void* handler = (void*)entry[5];
            CPoint point;
            ((int*)&point)[0] = (short)lParam;
            ((int*)&point)[1] = lParam >> 16;
            switch ((AfxSig)entry[4])
            {
            case AfxSig.AfxSig_vv:
                ((delegate*<CWnd*, void>)handler)(target);
                return 0;
            case AfxSig.AfxSig_lwl:
                return ((delegate*<CWnd*, uint, int, int>)handler)(target, wParam, lParam);
            case AfxSig.AfxSig_bD:
                return ((delegate*<CWnd*, CDC*, int>)handler)(target, CDCFromHandle((HDC__*)wParam));
            case AfxSig.AfxSig_vw:
                ((delegate*<CWnd*, uint, void>)handler)(target, wParam);
                return 0;
            case AfxSig.AfxSig_vwp:
                ((delegate*<CWnd*, uint, CPoint, void>)handler)(target, wParam, point);
                return 0;
            case AfxSig.AfxSig_u_v:
                return (int)((delegate*<CWnd*, uint>)handler)(target);
            case AfxSig.AfxSig_hDWw:
                return (int)((delegate*<CWnd*, CDC*, CWnd*, uint, HBRUSH__*>)handler)(target, CDCFromHandle((HDC__*)wParam), CWndFromHandle((HWND__*)lParam), ctlColor ? message - 0x132u : 0u);
            case AfxSig.AfxSig_vMEASUREITEM:
                ((delegate*<CWnd*, tagMEASUREITEMSTRUCT*, void>)handler)(target, (tagMEASUREITEMSTRUCT*)lParam);
                return 0;
            }
            return 0;
        }
        finally
        {
            window.Busy.Remove(message);
            s_currentWindow = savedWindow;
            s_currentMessage = savedMessage;
            s_currentWParam = savedWParam;
            s_currentLParam = savedLParam;
        }
    }

    /// <summary>
    /// CWnd::OnCommand: the map's entry for the command's code (high word) and id (low word); a
    /// dialog ends with IDOK (1) or IDCANCEL (2) when its map has none. Nonzero when handled.
    /// </summary>
    internal static int CWndOnCommand(CWnd* window, uint wParam, int lParam)
    {
        int* entry = FindEntry(window, 273u, wParam >> 16, wParam & 0xFFFFu);
        if (entry != null)
        {
            ((delegate*<CWnd*, void>)entry[5])(window);
            return 1;
        }
        Window record = FindWindow(GetSafeHwnd(window));
        if (record != null && record.Class == "#32770" && (wParam == 1u || wParam == 2u))
        {
            CDialogEndDialog((CDialog*)window, (int)wParam);
            return 1;
        }
        return 0;
    }

    /// <summary>CWnd::Default: the message being handled, to the window class's procedure.</summary>
    internal static int CWndDefault(CWnd* window)
    {
        Window record = FindWindow(s_currentWindow);
        return record == null ? 0 : DefWindowProc(s_currentWindow, record, s_currentMessage, s_currentWParam, s_currentLParam);
    }

    /// <summary>Makes the dialog's window and controls from its template, binds them (DoDataExchange) and runs OnInitDialog.</summary>
    internal static HWND__* CreateDialogFromTemplate(CDialog* dialog, uint templateId)
    {
        (string Class, int Id, int Style, int Width, int Height)[] template = DialogTemplates[templateId];
        HWND__* hwnd = CreateWindowExW(0, "#32770", template[0].Style, template[0].Width, template[0].Height, null, 0);
        FindWindow(hwnd).Object = (CWnd*)dialog;
        *(HWND__**)((byte*)dialog + 32) = hwnd;
        for (int i = 1; i < template.Length; i++)
        {
            CreateWindowExW(0, template[i].Class, template[i].Style | 0x50000000, template[i].Width, template[i].Height, hwnd, template[i].Id);
        }
        void** table = *(void***)dialog;
        int* exchange = stackalloc int[3] { 0, (int)dialog, 0 };
        if (table[VtDoDataExchange] != null)
        {
            ((delegate*<CWnd*, CDataExchange*, void>)table[VtDoDataExchange])((CWnd*)dialog, (CDataExchange*)exchange);
        }
        if (table[VtOnInitDialog] == null || ((delegate*<CWnd*, int>)table[VtOnInitDialog])((CWnd*)dialog) != 0)
        {
            SetFocus(template.Length > 1 ? GetDlgItem(hwnd, template[1].Id) : hwnd);
        }
        return hwnd;
    }

    /// <summary>
    /// CWnd::RunModalLoop: this thread's messages and timers, each offered to the dialog's
    /// PreTranslateMessage first, until EndDialog; returns the dialog's result.
    /// </summary>
    internal static int RunModalLoop(CDialog* dialog)
    {
        Window window = FindWindow(GetSafeHwnd((CWnd*)dialog));
        void* preTranslate = (*(void***)dialog)[VtPreTranslateMessage];
        tagMSG msg;
        int* m = (int*)&msg;
        while (window.DialogResult == null)
        {
            if (PeekMessage(&msg, 50) && (preTranslate != null ? ((delegate*<CWnd*, tagMSG*, int>)preTranslate)((CWnd*)dialog, &msg) : CDialogPreTranslateMessage(dialog, &msg)) == 0)
            {
                SendMessageW((HWND__*)m[0], (uint)m[1], (uint)m[2], m[3]);
            }
        }
        return window.DialogResult.Value;
    }

    /// <summary>EndDialog: the modal loop ends with this result.</summary>
    internal static void CDialogEndDialog(CDialog* dialog, int result)
    {
        Window window = FindWindow(GetSafeHwnd((CWnd*)dialog));
        if (window != null)
        {
            window.DialogResult = result;
        }
    }

    /// <summary>CDialog::PreTranslateMessage: the stand-in has no dialog keyboard navigation, so nothing is translated.</summary>
    internal static int CDialogPreTranslateMessage(CDialog* dialog, tagMSG* msg)
    {
        return 0;
    }

    /// <summary>Binds the control `id` of the dialog to the CWnd once, calling its PreSubclassWindow.</summary>
    internal static void DDX_Control(CDataExchange* exchange, int id, CWnd* control)
    {
        if (GetSafeHwnd(control) != null)
        {
            return;
        }
        CWnd* dialog = *(CWnd**)((byte*)exchange + 4);
        HWND__* hwnd = GetDlgItem(GetSafeHwnd(dialog), id);
        if (hwnd == null)
        {
            AfxThrowInvalidArgException();
        }
        *(HWND__**)((byte*)control + 32) = hwnd;
        FindWindow(hwnd).Object = control;
        void** table = *(void***)control;
        if (table != null && table[VtPreSubclassWindow] != null)
        {
            ((delegate*<CWnd*, void>)table[VtPreSubclassWindow])(control);
        }
    }

    /// <summary>CDC::FromHandle: a temporary CDC (handle +4 and attribute handle +8) that lives as long as the DC.</summary>
    internal static CDC* CDCFromHandle(HDC__* hdc)
    {
        DeviceContext dc = FindDC(hdc);
        if (dc == null)
        {
            return null;
        }
        if (dc.Temporary == null)
        {
            dc.Temporary = (CDC*)Marshal.AllocHGlobal(12);
            CDCAttach(dc.Temporary, hdc);
        }
        return dc.Temporary;
    }

    /// <summary>CWnd::FromHandle: the window's CWnd, or a temporary one holding the handle at +32.</summary>
    internal static CWnd* CWndFromHandle(HWND__* hwnd)
    {
        Window window = FindWindow(hwnd);
        if (window == null)
        {
            return null;
        }
        if (window.Object == null && window.TemporaryObject == null)
        {
            window.TemporaryObject = (CWnd*)Marshal.AllocHGlobal(84);
            *(void**)window.TemporaryObject = null;
            *(HWND__**)((byte*)window.TemporaryObject + 32) = hwnd;
        }
        return window.Object != null ? window.Object : window.TemporaryObject;
    }

    private static readonly Dictionary<IntPtr, IntPtr> s_temporaryGdiObjects = new Dictionary<IntPtr, IntPtr>();

    /// <summary>CDC::SelectGdiObject: selects the object and answers the one selected before as a temporary CGdiObject.</summary>
    internal static CGdiObject* CDCSelectGdiObject(HDC__* hdc, void* handle)
    {
        void* previous = SelectObject(hdc, handle);
        if (previous == null)
        {
            return null;
        }
        lock (s_temporaryGdiObjects)
        {
            IntPtr wrapper;
            if (!s_temporaryGdiObjects.TryGetValue((IntPtr)previous, out wrapper))
            {
                wrapper = s_temporaryGdiObjects[(IntPtr)previous] = Marshal.AllocHGlobal(8);
                CGdiObjectAttach((CGdiObject*)wrapper, previous);
            }
            return (CGdiObject*)wrapper;
        }
    }

    /// <summary>CGdiObject::Attach.</summary>
    internal static int CGdiObjectAttach(CGdiObject* gdiObject, void* handle)
    {
        if (handle == null)
        {
            return 0;
        }
        *(void**)((byte*)gdiObject + 4) = handle;
        return 1;
    }

    /// <summary>CDC::Attach.</summary>
    internal static int CDCAttach(CDC* dc, HDC__* hdc)
    {
        if (hdc == null)
        {
            return 0;
        }
        *(HDC__**)((byte*)dc + 4) = hdc;
        *(HDC__**)((byte*)dc + 8) = hdc;
        return 1;
    }

    /// <summary>CWnd::EnableWindow.</summary>
    internal static int CWndEnableWindow(CWnd* window, int enable)
    {
        return EnableWindow(GetSafeHwnd(window), enable);
    }

    /// <summary>CWnd::GetStyle.</summary>
    internal static uint CWndGetStyle(CWnd* window)
    {
        return (uint)GetWindowLongW(GetSafeHwnd(window), -16);
    }

    /// <summary>CWnd::ModifyStyle: nonzero when the style changed.</summary>
    internal static int CWndModifyStyle(CWnd* window, uint remove, uint add, uint flags)
    {
        Window record = FindWindow(GetSafeHwnd(window));
        if (record == null)
        {
            return 0;
        }
        int style = (int)((uint)record.Style & ~remove | add);
        if (style == record.Style)
        {
            return 0;
        }
        record.Style = style;
        return 1;
    }

    /// <summary>CWnd::PreSubclassWindow: MFC's base does nothing.</summary>
    internal static void CWndPreSubclassWindow(CWnd* window)
    {
    }

    /// <summary>CWnd::EnableToolTips: the window shows its tool tips from now on; returns the earlier setting.</summary>
    internal static int CWndEnableToolTips(CWnd* window, int enable)
    {
        Window record = FindWindow(GetSafeHwnd(window));
        if (record == null)
        {
            return 0;
        }
        bool previous = record.ToolTips;
        record.ToolTips = enable != 0;
        return previous ? 1 : 0;
    }

    /// <summary>CWinApp::InitInstance.</summary>
    internal static int CWinAppInitInstance(CWinApp* app)
    {
        return 1;
    }

    /// <summary>CWinApp's destructor: the module no longer has an app object.</summary>
    internal static void DestroyCWinApp(CWinApp* app)
    {
        if (*(CWinApp**)((byte*)AfxGetModuleState() + 4) == app)
        {
            *(CWinApp**)((byte*)AfxGetModuleState() + 4) = null;
        }
    }

    /// <summary>CSingleLock::Unlock: the lock's object (+0, a CCriticalSection) is left when acquired (+8).</summary>
    internal static int CSingleLockUnlock(CSingleLock* singleLock)
    {
        if (*(int*)((byte*)singleLock + 8) != 0)
        {
            CCriticalSectionUnlock(*(CCriticalSection**)singleLock);
            *(int*)((byte*)singleLock + 8) = 0;
        }
        return 1;
    }

    /// <summary>
    /// AfxBeginThread: a CWinThread with m_bAutoDelete (+40) set and its thread handle at +44. When
    /// the thread ends, an object that still deletes itself closes its handle and is freed, as
    /// AfxEndThread does.
    /// </summary>
    internal static CWinThread* AfxBeginThread(delegate*<void*, uint> start, void* parameter, int priority, uint stackSize, uint flags, _SECURITY_ATTRIBUTES* securityAttributes)
    {
        CWinThread* thread = (CWinThread*)Marshal.AllocHGlobal(64);
        *(int*)((byte*)thread + 40) = 1;
        *(void**)((byte*)thread + 44) = CreateThread(start, parameter, flags, () =>
        {
            if (*(int*)((byte*)thread + 40) != 0)
            {
                CloseHandle(*(void**)((byte*)thread + 44));
                Marshal.FreeHGlobal((IntPtr)thread);
            }
        });
        return thread;
    }

    /// <summary>CArchive::Read: copies from its buffer (current +28, end +32) and answers how much it copied.</summary>
    internal static uint CArchiveRead(CArchive* archive, void* buffer, uint count)
    {
        byte* current = *(byte**)((byte*)archive + 28);
        uint available = (uint)(*(byte**)((byte*)archive + 32) - current);
        uint copied = Math.Min(count, available);
        Buffer.MemoryCopy(current, buffer, count, copied);
        *(byte**)((byte*)archive + 28) = current + copied;
        return copied;
    }

    /// <summary>CPlex::FreeDataChain: frees each block of the chain (next block +0).</summary>
    internal static void CPlexFreeDataChain(CPlex* plex)
    {
        while (plex != null)
        {
            CPlex* next = *(CPlex**)plex;
            Marshal.FreeHGlobal((IntPtr)plex);
            plex = next;
        }
    }

    /// <summary>CList::AddTail: a new node in a block of its own (the list's blocks +20) holding the value at +8.</summary>
    internal static __POSITION* CListAddTail(CList* list, uint* value)
    {
        CPlex* block = (CPlex*)Marshal.AllocHGlobal(8 + 12);
        *(CPlex**)block = *(CPlex**)((byte*)list + 20);
        *(CPlex**)((byte*)list + 20) = block;
        CList.CNode* node = (CList.CNode*)CPlexData(block);
        CList.CNode* tail = *(CList.CNode**)((byte*)list + 8);
        *(CList.CNode**)node = null;
        *(CList.CNode**)((byte*)node + 4) = tail;
        *(uint*)((byte*)node + 8) = *value;
        *(CList.CNode**)(tail != null ? (byte*)tail : (byte*)list + 4) = node;
        *(CList.CNode**)((byte*)list + 8) = node;
        *(int*)((byte*)list + 12) += 1;
        return (__POSITION*)node;
    }

    internal static void AfxThrowMemoryException()
    {
        throw new NativeException("CMemoryException", -2147024882);
    }

    internal static void AfxThrowInvalidArgException()
    {
        throw new NativeException("CInvalidArgException", -2147024809);
    }

    internal static void AfxThrowArchiveException(int cause, char* archiveName)
    {
        throw new NativeException("CArchiveException", cause);
    }

    private static AFX_MODULE_STATE* s_moduleState;

    /// <summary>The plug-in module's state: its app object +4, its instance handle +8.</summary>
    internal static AFX_MODULE_STATE* AfxGetModuleState()
    {
        if (s_moduleState == null)
        {
            AFX_MODULE_STATE* state = (AFX_MODULE_STATE*)Marshal.AllocHGlobal(16);
            *(void**)state = null;
            *(void**)((byte*)state + 4) = null;
            *(IntPtr*)((byte*)state + 8) = NewHandle();
            s_moduleState = state;
        }
        return s_moduleState;
    }

    private static readonly Dictionary<string, IntPtr> s_runtimeClasses = new Dictionary<string, IntPtr>();

    /// <summary>A CRuntimeClass: its name (ANSI) +0 and object size +4.</summary>
    private static CRuntimeClass* RuntimeClass(string name, int size)
    {
        lock (s_runtimeClasses)
        {
            IntPtr runtimeClass;
            if (!s_runtimeClasses.TryGetValue(name, out runtimeClass))
            {
                runtimeClass = s_runtimeClasses[name] = Marshal.AllocHGlobal(24);
                *(IntPtr*)runtimeClass = Marshal.StringToHGlobalAnsi(name);
                *(int*)((byte*)runtimeClass + 4) = size;
            }
            return (CRuntimeClass*)runtimeClass;
        }
    }

    internal static CRuntimeClass* CDialogGetThisClass()
    {
        return RuntimeClass("CDialog", sizeof(CDialog));
    }

    internal static CRuntimeClass* CButtonGetThisClass()
    {
        return RuntimeClass("CButton", sizeof(CWnd));
    }

    internal static CRuntimeClass* CComboBoxGetThisClass()
    {
        return RuntimeClass("CComboBox", sizeof(CComboBox));
    }

    internal static CRuntimeClass* CEditGetThisClass()
    {
        return RuntimeClass("CEdit", sizeof(CEdit));
    }

    internal static CRuntimeClass* CStaticGetThisClass()
    {
        return RuntimeClass("CStatic", sizeof(CWnd));
    }
}

internal unsafe partial class Module1
{
    /// <summary>CWinApp's constructor: zeroed, and the module's app object (+4 of its state) from now on.</summary>
    internal static CWinApp* ConstructWinApp(CWinApp* app)
    {
        for (int i = 0; i < sizeof(CWinApp); i++)
        {
            ((byte*)app)[i] = 0;
        }
        *(CWinApp**)((byte*)AfxGetModuleState() + 4) = app;
        return app;
    }
}
