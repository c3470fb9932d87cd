/*
 * Thin helpers that reach into native object layouts at fixed byte offsets and forward to Win32,
 * GDI, GDI+ and COM calls. A window's own handle is read at offset 32 of its object, and GDI
 * object and DC handles at offset 4. A progress dialog is driven from outside through a director
 * object that sends or posts private WM_COMMAND codes 4321000 to 4321003. ProgressDlgOnCommand
 * maps those codes back onto close, position, bar colour and marquee handlers. The remaining
 * routines construct, copy, attach, detach and destroy handles, strings, variants, registry keys,
 * critical sections, arrays and lists. Their copy constructors either share data through a
 * reference count or move ownership and empty the source.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Selects a bitmap into the DC's handle (offset 4) and returns the previous object as a bitmap
    /// pointer; a null bitmap passes a null handle instead of reading through the pointer.
    /// </summary>
    internal static unsafe CBitmap* CDCSelectObject(CDC* dc, CBitmap* bitmap)
    {
        void* bitmapHandle;
        if (bitmap == null)
        {
            bitmapHandle = null;
        }
        else
        {
            // The bitmap's GDI handle lives at offset 4, the same slot GetSafeHandle reads for any
            // GDI object wrapper.
            bitmapHandle = (void*)*(UInt32*)((byte*)bitmap + 4);
        }

        return (CBitmap*)CDCSelectGdiObject(*(HDC__**)((byte*)dc + 4), bitmapHandle);
    }

    /// <summary>
    /// Computes bottom (offset 12) minus top (offset 4); for top 10 and bottom 50 the height is 40,
    /// and a rectangle with bottom above top gives a negative result.
    /// </summary>
    internal static unsafe Int32 CRectHeight(CRect* rect)
    {
        return *(Int32*)((byte*)rect + 12) - *(Int32*)((byte*)rect + 4);
    }

    /// <summary>
    /// Creates a bitmap compatible with pDC's handle and attaches it to the wrapper, so the
    /// returned value is the attach result rather than the raw handle.
    /// </summary>
    internal static unsafe Int32 CBitmapCreateCompatibleBitmap(CBitmap* bitmap, CDC* pDC, Int32 nWidth, Int32 nHeight)
    {
        return CGdiObjectAttach((CGdiObject*)bitmap, (void*)CreateCompatibleBitmap(*(HDC__**)((byte*)pDC + 4), nWidth, nHeight));
    }

    /// <summary>
    /// Null-tolerant read of the DC handle at offset 4; a null wrapper yields a null handle instead
    /// of a fault.
    /// </summary>
    internal static unsafe HDC__* GetSafeHdc(CDC* dc)
    {
        void* dcHandle;
        if (dc == null)
        {
            dcHandle = null;
        }
        else
        {
            dcHandle = (void*)*(UInt32*)((byte*)dc + 4);
        }

        return (HDC__*)dcHandle;
    }

    /// <summary>
    /// Creates a memory DC compatible with pDC and attaches it to dc; a null pDC passes a null
    /// handle, which CreateCompatibleDC treats as a request for a screen-compatible DC.
    /// </summary>
    internal static unsafe Int32 CDCCreateCompatibleDC(CDC* dc, CDC* pDC)
    {
        void* sourceHandle;
        if (pDC == null)
        {
            sourceHandle = null;
        }
        else
        {
            sourceHandle = (void*)*(UInt32*)((byte*)pDC + 4);
        }

        return CDCAttach(dc, CreateCompatibleDC((HDC__*)sourceHandle));
    }

    /// <summary>
    /// Shrinks the rectangle in place: left and top move inward by adding, right and bottom by
    /// subtracting, so (0,0,100,50) deflated by 5,5,5,5 becomes (5,5,95,45); negative arguments
    /// grow it.
    /// </summary>
    internal static unsafe void DeflateRect(CRect* rect, Int32 l, Int32 t, Int32 r, Int32 b)
    {
        *(Int32*)rect += l;
        *(Int32*)((byte*)rect + 4) += t;
        *(Int32*)((byte*)rect + 8) -= r;
        *(Int32*)((byte*)rect + 12) -= b;
    }

    /// <summary>
    /// Same null-safe pattern as GetSafeHdc, applied to any GDI object wrapper.
    /// </summary>
    internal static unsafe void* GetSafeHandle(CGdiObject* gdiObject)
    {
        void* handle;
        if (gdiObject == null)
        {
            handle = null;
        }
        else
        {
            handle = (void*)*(UInt32*)((byte*)gdiObject + 4);
        }

        return handle;
    }

    /// <summary>
    /// Sends message 48 to the window at offset 32 with the font handle as wParam and bRedraw as
    /// lParam; a null font sends a zero handle.
    /// </summary>
    internal static unsafe void SetFont(CWnd* window, CFont* pFont, Int32 bRedraw)
    {
        void* fontHandle;
        if (pFont == null)
        {
            fontHandle = null;
        }
        else
        {
            // The font's native handle is at offset 4 of the wrapper, read here as a pointer
            // rather than as a 32-bit value.
            fontHandle = *(void**)((byte*)pFont + 4);
        }

        SendMessageW(*(HWND__**)((byte*)window + 32), 48u, ((UInt32)fontHandle), bRedraw);
    }

    /// <summary>
    /// Creates the font from the LOGFONT and attaches the new handle to the wrapper; the attach
    /// result is what the caller sees.
    /// </summary>
    internal static unsafe Int32 CreateFontIndirect(CFont* font, tagLOGFONTW* lpLogFont)
    {
        return CGdiObjectAttach((CGdiObject*)font, (void*)CreateFontIndirectW(lpLogFont));
    }

    /// <summary>
    /// Construction and destruction of the base object need no work, so both routines only pass the
    /// pointer through or return.
    /// </summary>
    internal static unsafe CObject* ConstructCObject(CObject* aThis)
    {
        return aThis;
    }

    internal static unsafe void DestroyCObject(CObject* aThis)
    {
    }

    internal static unsafe CRuntimeClass* EditGetBaseClass()
    {
        return CEditGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* EditGetMessageMap(COneHPEdit* aThis)
    {
        return EditGetThisMessageMap();
    }

    /// <summary>
    /// Base subclass handling runs first, and tooltips are enabled only after the window is
    /// attached to the wrapper.
    /// </summary>
    internal static unsafe void EditPreSubclassWindow(COneHPEdit* edit)
    {
        CWndPreSubclassWindow((CWnd*)edit);
        CWndEnableToolTips((CWnd*)edit, 1);
    }

    /// <summary>
    /// Clears the hover state word at offset 176 and invalidates the whole client area with erase,
    /// so the next paint draws the control in its normal state.
    /// </summary>
    internal static unsafe Int32 EditOnMouseLeave(COneHPEdit* edit, UInt32 wParam, Int32 lParam)
    {
        UInt32* hoverState;
        hoverState = (UInt32*)((byte*)edit + 176);
        *(UInt32*)hoverState = 0;
        InvalidateRect(*(HWND__**)((byte*)edit + 32), null, 1);
        return 0;
    }

    /// <summary>
    /// Sends message 178 with lpRect as lParam; the window fills the caller's rectangle, and wParam
    /// is unused.
    /// </summary>
    internal static unsafe void GetRect(CEdit* edit, tagRECT* lpRect)
    {
        SendMessageW(*(HWND__**)((byte*)edit + 32), 178u, 0u, lpRect);
    }

    internal static unsafe CRuntimeClass* ImgButtonGetBaseClass()
    {
        return CButtonGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* ImgButtonGetMessageMap(COneHPImgButton* aThis)
    {
        return ImgButtonGetThisMessageMap();
    }

    /// <summary>
    /// Redraws the button right away through a temporary window DC after the enable change; the DC
    /// is always released, and the earlier state is returned (nonzero if it was disabled).
    /// </summary>
    internal static unsafe Int32 ImgButtonEnableWindow(COneHPImgButton* button, Int32 bEnable)
    {
        Int32 previousState;
        previousState = CWndEnableWindow((CWnd*)button, bEnable);
        CDC* dc;
        dc = CDCFromHandle((HDC__*)GetDC(*(HWND__**)((byte*)button + 32)));
        ImgButtonPaint(button, dc);
        ReleaseDC(*(HWND__**)((byte*)button + 32), *(HDC__**)((byte*)dc + 4));
        return previousState;
    }

    /// <summary>
    /// Same reset as EditOnMouseLeave but for the button, whose state field is at offset 128.
    /// </summary>
    internal static unsafe Int32 ImgButtonOnMouseLeave(COneHPImgButton* button, UInt32 wParam, Int32 lParam)
    {
        UInt32* hoverState;
        hoverState = (UInt32*)((byte*)button + 128);
        *(UInt32*)hoverState = 0;
        InvalidateRect(*(HWND__**)((byte*)button + 32), null, 1);
        return 0;
    }

    /// <summary>
    /// Returns nonzero without drawing, so the background is reported as erased and all drawing is
    /// left to ImgButtonPaint.
    /// </summary>
    internal static unsafe Int32 ImgButtonOnEraseBkgnd(COneHPImgButton* button, CDC* pDC)
    {
        return 1;
    }

    internal static unsafe CRuntimeClass* LabelGetBaseClass()
    {
        return CStaticGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* LabelGetMessageMap(COneHPLabel* aThis)
    {
        return LabelGetThisMessageMap();
    }

    /// <summary>
    /// Rejects a wrapper whose DC handle at offset 4 is zero by throwing before SetDCBrushColor is
    /// called; otherwise returns that call's previous colour.
    /// </summary>
    internal static unsafe UInt32 CDCSetDCBrushColor(CDC* dc, UInt32 crColor)
    {
        UInt32 dcHandle;
        dcHandle = *(UInt32*)((byte*)dc + 4);
        if (dcHandle == 0)
        {
            AfxThrowInvalidArgException();
        }

        return SetDCBrushColor((HDC__*)dcHandle, crColor);
    }

    internal static unsafe CRuntimeClass* MessageDlgGetBaseClass()
    {
        return CDialogGetThisClass();
    }

    /// <summary>
    /// A null handle does nothing. When the target window belongs to another thread than the
    /// current foreground window, input processing is attached for the duration of BringWindowToTop
    /// and detached straight afterwards.
    /// </summary>
    internal static unsafe void ForcedSetForegroundWindow(HWND__* hWnd)
    {
        if (hWnd != null)
        {
            UInt32 foregroundThread;
            foregroundThread = GetWindowThreadProcessId(GetForegroundWindow(), null);
            UInt32 targetThread;
            targetThread = GetWindowThreadProcessId(hWnd, null);
            if (foregroundThread != targetThread)
            {
                // The attach and detach calls use the same argument order, so the second call
                // undoes exactly the first.
                AttachThreadInput(targetThread, foregroundThread, 1);
                BringWindowToTop(hWnd);
                AttachThreadInput(targetThread, foregroundThread, 0);
            }
            else
            {
                BringWindowToTop(hWnd);
            }
        }
    }

    /// <summary>
    /// The message dialog binds no controls, so data exchange is empty.
    /// </summary>
    internal static unsafe void MessageDlgDoDataExchange(COneHpMessageDlg* dialog, CDataExchange* pDX)
    {
    }

    internal static unsafe AFX_MSGMAP* MessageDlgGetMessageMap(COneHpMessageDlg* aThis)
    {
        return MessageDlgGetThisMessageMap();
    }

    /// <summary>
    /// Each button ends the dialog with a result stored in the dialog object: OK uses offset 416,
    /// the second button 420, and Cancel and Close share 424.
    /// </summary>
    internal static unsafe void MessageDlgOnBnClickedOk(COneHpMessageDlg* dialog)
    {
        CDialogEndDialog((CDialog*)dialog, *(Int32*)((byte*)dialog + 416));
    }

    internal static unsafe void MessageDlgOnBnClickedCancel(COneHpMessageDlg* dialog)
    {
        CDialogEndDialog((CDialog*)dialog, *(Int32*)((byte*)dialog + 424));
    }

    internal static unsafe void MessageDlgOnClose(COneHpMessageDlg* dialog)
    {
        CDialogEndDialog((CDialog*)dialog, *(Int32*)((byte*)dialog + 424));
    }

    /// <summary>
    /// Clears the byte flag at offset 208 before releasing mouse capture, then lets default
    /// processing handle the button-up.
    /// </summary>
    internal static unsafe void MessageDlgOnLButtonUp(COneHpMessageDlg* dialog, UInt32 nFlags, CPoint point)
    {
        *(Byte*)((byte*)dialog + 208) = 0;
        ReleaseCapture();
        CWndDefault((CWnd*)dialog);
    }

    internal static unsafe void MessageDlgOnBnClickedButton2(COneHpMessageDlg* dialog)
    {
        CDialogEndDialog((CDialog*)dialog, *(Int32*)((byte*)dialog + 420));
    }

    /// <summary>
    /// Every message is first relayed to the window whose handle is at offset 272, using message
    /// 1031 with the message pointer as lParam, before the base dialog's pre-translation decides
    /// the return value.
    /// </summary>
    internal static unsafe Int32 MessageDlgPreTranslateMessage(COneHpMessageDlg* dialog, tagMSG* pMsg)
    {
        SendMessageW(*(HWND__**)((byte*)dialog + 272), 1031u, 0u, pMsg);
        return CDialogPreTranslateMessage((CDialog*)dialog, pMsg);
    }

    /// <summary>
    /// SendMessage and CWndSendMessage are identical forwarders to the handle at offset 32.
    /// </summary>
    internal static unsafe Int32 SendMessage(CWnd* window, UInt32 message, UInt32 wParam, Int32 lParam)
    {
        return SendMessageW(*(HWND__**)((byte*)window + 32), message, wParam, lParam);
    }

    internal static unsafe Int32 CWndSendMessage(CWnd* window, UInt32 message, UInt32 wParam, Int32 lParam)
    {
        return SendMessageW(*(HWND__**)((byte*)window + 32), message, wParam, lParam);
    }

    internal static unsafe Int32 CWndIsIconic(CWnd* aThis)
    {
        return IsIconic(*(HWND__**)((byte*)aThis + 32));
    }

    internal static unsafe HWND__* GetSafeHwnd(CWnd* window)
    {
        void* windowHandle;
        if (window == null)
        {
            windowHandle = null;
        }
        else
        {
            windowHandle = (void*)*(UInt32*)((byte*)window + 32);
        }

        return (HWND__*)windowHandle;
    }

    /// <summary>
    /// Destroying the plugin object runs only the application base destructor.
    /// </summary>
    internal static unsafe void DestroyPlugin(CPlugin* plugin)
    {
        DestroyCWinApp((CWinApp*)plugin);
    }

    /// <summary>
    /// Runs the base initialisation but returns 1 whatever the base returned.
    /// </summary>
    internal static unsafe Int32 PluginInitInstance(CPlugin* plugin)
    {
        CWinAppInitInstance((CWinApp*)plugin);
        return 1;
    }

    /// <summary>
    /// Returns the fixed interval 0x1388, i.e. 5000, regardless of the object's state.
    /// </summary>
    internal static unsafe UInt32 GetApplicationRecoveryPingInterval(CWinApp* aThis)
    {
        return 0x1388u;
    }

    internal static unsafe void* GetApplicationRecoveryParameter(CWinApp* aThis)
    {
        return null;
    }

    internal static unsafe UInt32 GetApplicationRestartFlags(CWinApp* aThis)
    {
        return 0;
    }

    /// <summary>
    /// The six restart and recovery queries test single bits of the flag word at offset 172 and
    /// return the masked bit itself, not 0 or 1; with the word set to 0x28 this one returns 0x20,
    /// SupportsAutosaveAtInterval returns 8, and the others return 0.
    /// </summary>
    internal static unsafe Int32 RestoreAutosavedFilesAtRestart(CWinApp* aThis)
    {
        return *(Int32*)((byte*)aThis + 172) & 0x20;
    }

    internal static unsafe Int32 ReopenPreviousFilesAtRestart(CWinApp* aThis)
    {
        return *(Int32*)((byte*)aThis + 172) & 0x10;
    }

    internal static unsafe Int32 SupportsAutosaveAtInterval(CWinApp* aThis)
    {
        return *(Int32*)((byte*)aThis + 172) & 8;
    }

    internal static unsafe Int32 SupportsAutosaveAtRestart(CWinApp* aThis)
    {
        return *(Int32*)((byte*)aThis + 172) & 4;
    }

    internal static unsafe Int32 SupportsApplicationRecovery(CWinApp* aThis)
    {
        return *(Int32*)((byte*)aThis + 172) & 2;
    }

    internal static unsafe Int32 SupportsRestartManager(CWinApp* aThis)
    {
        return *(Int32*)((byte*)aThis + 172) & 1;
    }

    internal static unsafe CRuntimeClass* ProgressDlgGetBaseClass()
    {
        return CDialogGetThisClass();
    }

    /// <summary>
    /// Binds the dialog resource control IDC_PROGRESS to the progress control embedded at offset
    /// 296 of the dialog.
    /// </summary>
    internal static unsafe void ProgressDlgDoDataExchange(CProgressDlg* dialog, CDataExchange* pDX)
    {
        DDX_Control(pDX, IDC_PROGRESS, (CWnd*)((byte*)dialog + 296));
    }

    internal static unsafe AFX_MSGMAP* ProgressDlgGetMessageMap(CProgressDlg* aThis)
    {
        return ProgressDlgGetThisMessageMap();
    }

    /// <summary>
    /// The timer id is ignored; every tick pushes the shared global g_TimerPos into the bar.
    /// </summary>
    internal static unsafe void ProgressDlgOnTimer(CProgressDlg* dialog, UInt32 nIdEvent)
    {
        ProgressDlgSetPos(dialog, g_TimerPos);
    }

    /// <summary>
    /// Stores the mode as a 0 or 1 byte at offset 592 and switches the embedded control at offset
    /// 296, whose own window handle sits at 296 + 32 = 328.
    /// </summary>
    internal static unsafe void ProgressDlgSetMarquee(CProgressDlg* dialog, Int32 enable)
    {
        UInt32 flag;
        if (enable == 0)
        {
            flag = 0u;
        }
        else
        {
            flag = 1u;
        }

        Byte marquee = (Byte)flag;
        *(Byte*)((byte*)dialog + 592) = marquee;
        if (marquee != 0)
        {
            // When turning on, style bit 8 is added before message 1034 starts the animation with
            // interval 75.
            CWndModifyStyle((CWnd*)((byte*)dialog + 296), 0u, 8u, 0u);
            SendMessageW(*(HWND__**)((byte*)dialog + 328), 1034u, 1u, 75);
        }
        else
        {
            // When turning off, the animation is stopped first and style bit 8 removed afterwards,
            // the reverse of the turn-on order.
            SendMessageW(*(HWND__**)((byte*)dialog + 328), 1034u, 0u, 0);
            CWndModifyStyle((CWnd*)((byte*)dialog + 296), 8u, 0u, 0u);
        }

        // The dialog is invalidated without erasing its background.
        InvalidateRect(*(HWND__**)((byte*)dialog + 32), null, 0);
    }

    /// <summary>
    /// Command handler for the progress dialog. The four private codes close it, set the position
    /// from lParam, run ProgressDlgSetBarRed and switch marquee mode; every other code goes to the base handler.
    /// </summary>
    internal static unsafe Int32 ProgressDlgOnCommand(CProgressDlg* dialog, UInt32 wParam, Int32 lParam)
    {
        // These codes are the ones the director routines send or post; lParam carries the percent
        // for 4321001 and the 0 or 1 marquee flag for 4321003.
        if (wParam == 4321000)
        {
            ProgressDlgClose(dialog);
            return 1;
        }
        else
        {
            if (wParam == 4321001)
            {
                ProgressDlgSetPos(dialog, lParam);
                return 1;
            }
            else
            {
                if (wParam == 4321002)
                {
                    ProgressDlgSetBarRed(dialog);
                    return 1;
                }
                else
                {
                    if (wParam == 4321003)
                    {
                        ProgressDlgSetMarquee(dialog, lParam);
                        return 1;
                    }
                    else
                    {
                        return CWndOnCommand((CWnd*)dialog, wParam, lParam);
                    }
                }
            }
        }
    }

    /// <summary>
    /// SetMarquee, SetPos and SetBarColor send their message straight to the progress control's
    /// handle at offset 32 and return the reply unchanged.
    /// </summary>
    internal static unsafe Int32 SetMarquee(CProgressCtrl* progress, Int32 fMarqueeMode, Int32 nInterval)
    {
        return SendMessageW(*(HWND__**)((byte*)progress + 32), 1034u, ((UInt32)fMarqueeMode), nInterval);
    }

    internal static unsafe Int32 SetPos(CProgressCtrl* progress, Int32 nPos)
    {
        return SendMessageW(*(HWND__**)((byte*)progress + 32), 1026u, ((UInt32)nPos), 0);
    }

    /// <summary>
    /// Destroying the lock object releases the lock, so a scope that ends also unlocks.
    /// </summary>
    internal static unsafe void DestroyCSingleLock(CSingleLock* singleLock)
    {
        CSingleLockUnlock(singleLock);
    }

    internal static unsafe Int32 CWndKillTimer(CWnd* window, UInt32 nIDEvent)
    {
        return KillTimer(*(HWND__**)((byte*)window + 32), nIDEvent);
    }

    /// <summary>
    /// The colour goes in lParam with wParam 0, and the reply is returned as the previous colour
    /// value.
    /// </summary>
    internal static unsafe UInt32 SetBarColor(CProgressCtrl* progress, UInt32 clrBar)
    {
        return (UInt32)SendMessageW(*(HWND__**)((byte*)progress + 32), 1033u, 0u, (int)clrBar);
    }

    /// <summary>
    /// Zeroes the thread handle at offset 0 and constructs the thread info block from offset 4,
    /// whose first field is the dialog window handle read by the other director routines.
    /// </summary>
    internal static unsafe CProgressDlgDirector* ConstructProgressDlgDirector(CProgressDlgDirector* aThis)
    {
        *(UInt32*)((byte*)aThis) = 0;
        ConstructProgressThreadInfo((ProgressThreadInfo*)((byte*)aThis + 4));
        return aThis;
    }

    /// <summary>
    /// Acts only when both the thread handle (offset 0) and the dialog window (offset 4) are set;
    /// afterwards it clears offsets 0, 4 and 8 and the byte flag at 16, so a second call does
    /// nothing.
    /// </summary>
    internal static unsafe void ProgressDlgDirectorClose(CProgressDlgDirector* director)
    {
        if (*(void**)((byte*)director) != null)
        {
            UInt32 dialogHandle;
            dialogHandle = *(UInt32*)((byte*)director + 4);
            if (dialogHandle != 0)
            {
                // The close command is posted rather than sent so this thread does not block on
                // the dialog's thread; ProgressDlgDirectorWaitForThread then runs on the thread handle before it is closed.
                PostMessageW(((HWND__*)dialogHandle), WM_COMMAND, 4321000u, 0);
                ProgressDlgDirectorWaitForThread(*(void**)director);
                CloseHandle(*(void**)director);
                *(UInt32*)((byte*)director) = 0;
                *(UInt32*)((byte*)director + 4) = 0;
                *(UInt32*)((byte*)director + 8) = 0;
                *(Byte*)((byte*)director + 16) = 0;
            }
        }
    }

    /// <summary>
    /// Updates are sent synchronously, and only while a dialog window exists and the byte flag at
    /// offset 16 is zero; the percent reaches ProgressDlgSetPos through ProgressDlgOnCommand.
    /// </summary>
    internal static unsafe void ProgressDlgDirectorSetPercent(CProgressDlgDirector* director, Int32 percent)
    {
        UInt32 dialogHandle;
        dialogHandle = *(UInt32*)((byte*)director + 4);
        if (dialogHandle != 0)
        {
            if (*(Byte*)((byte*)director + 16) == 0)
            {
                SendMessageW(((HWND__*)dialogHandle), WM_COMMAND, 4321001u, percent);
            }
        }
    }

    /// <summary>
    /// Marquee changes are posted rather than sent, under the same window and flag checks as ProgressDlgDirectorSetPercent.
    /// </summary>
    internal static unsafe void ProgressDlgDirectorSetMarquee(CProgressDlgDirector* director, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean enable)
    {
        UInt32 dialogHandle;
        dialogHandle = *(UInt32*)((byte*)director + 4);
        if (dialogHandle != 0)
        {
            if (*(Byte*)((byte*)director + 16) == 0)
            {
                // The boolean is turned into 1 or 0, which ProgressDlgSetMarquee then treats as on
                // when nonzero.
                PostMessageW(((HWND__*)dialogHandle), WM_COMMAND, 4321003u, (enable ? 1 : 0));
            }
        }
    }

    /// <summary>
    /// Resumes the thread whose handle is stored at offset 44 and returns ResumeThread's result.
    /// </summary>
    internal static unsafe UInt32 CWinThreadResumeThread(CWinThread* aThis)
    {
        return ResumeThread(*(void**)((byte*)aThis + 44));
    }

    /// <summary>
    /// Initialises the section at offset 8 with spin count 0, returning 0 on success or a failure
    /// code. A positive Win32 error is folded under the 0x8007 prefix, so error 8 becomes
    /// 0x80070008, while zero or negative values pass through unchanged.
    /// </summary>
    internal static unsafe Int32 CCriticalSectionInit(CCriticalSection* aThis)
    {
        Int32 result;
        if (InitializeCriticalSectionAndSpinCount((_RTL_CRITICAL_SECTION*)((byte*)aThis + 8), 0u) == 0)
        {
            UInt32 lastError;
            UInt32 errorCode;
            lastError = GetLastError();
            if ((int)lastError <= 0)
            {
                errorCode = lastError;
            }
            else
            {
                errorCode = lastError & 0xffffu | 0x80070000u;
            }

            result = (Int32)errorCode;
        }
        else
        {
            result = 0;
        }

        return result;
    }

    internal static unsafe Int32 CCriticalSectionLock(CCriticalSection* section)
    {
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)section + 8));
        return 1;
    }

    /// <summary>
    /// The timeout is ignored: this overload blocks exactly like the one without it and returns 1.
    /// </summary>
    internal static unsafe Int32 CCriticalSectionLock(CCriticalSection* aThis, UInt32 dwTimeout)
    {
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)aThis + 8));
        return 1;
    }

    /// <summary>
    /// Returns 1 without touching any state.
    /// </summary>
    internal static unsafe Int32 CSyncObjectUnlock(CSyncObject* aThis, Int32 result, Int32* a3)
    {
        return 1;
    }

    internal static unsafe Int32 CCriticalSectionUnlock(CCriticalSection* section)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)section + 8));
        return 1;
    }

    /// <summary>
    /// Raises the exception with no arguments attached.
    /// </summary>
    internal static unsafe void AtlRaiseException(UInt32 dwExceptionCode, UInt32 dwExceptionFlags)
    {
        RaiseException(dwExceptionCode, dwExceptionFlags, 0u, null);
    }

    internal static unsafe void DestroyCComCriticalSection(ATL.CComCriticalSection* aThis)
    {
    }

    /// <summary>
    /// Initialises the section placed at the start of the object and returns 0 or a folded error
    /// code, as CCriticalSectionInit does.
    /// </summary>
    internal static unsafe Int32 CComCriticalSectionInit(ATL.CComCriticalSection* aThis)
    {
        Int32 result;
        if (InitializeCriticalSectionEx((_RTL_CRITICAL_SECTION*)aThis, 0u, 0u) == 0)
        {
            UInt32 lastError;
            UInt32 errorCode;
            lastError = GetLastError();
            if ((int)lastError <= 0)
            {
                errorCode = lastError;
            }
            else
            {
                // Same folding as CCriticalSectionInit: a positive Win32 error keeps its low 16 bits under the
                // 0x8007 prefix, so 1450 becomes 0x800705AA.
                errorCode = lastError & 0xffffu | 0x80070000u;
            }

            result = (Int32)errorCode;
        }
        else
        {
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Deletes the section and reports 0 unconditionally.
    /// </summary>
    internal static unsafe Int32 CComCriticalSectionTerm(ATL.CComCriticalSection* section)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
        return 0;
    }

    /// <summary>
    /// The module instance handle is read from offset 4.
    /// </summary>
    internal static unsafe HINSTANCE__* GetModuleInstance(ATL.CAtlBaseModule* aThis)
    {
        return *(HINSTANCE__**)((byte*)aThis + 4);
    }

    /// <summary>
    /// Copy constructor: the source string is duplicated and the destination takes the new pointer.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe ATL.CComBSTR* ConstructCComBSTRCopy(ATL.CComBSTR* destination, ATL.CComBSTR* source)
    {
        Char* copy;
        copy = CComBSTRCopy(source);
        *(Char**)destination = copy;
        // Throws only when the source held a string and duplication returned null; copying a null
        // source leaves the destination null without error.
        if (*(void**)source != null)
        {
            if (copy == null)
            {
                AtlThrowImpl(-2147024882);
            }
        }

        return destination;
    }

    /// <summary>
    /// Returns null for an empty source; otherwise allocates a new string of the same byte length,
    /// copying the bytes, so embedded zero characters are kept.
    /// </summary>
    internal static unsafe Char* CComBSTRCopy(ATL.CComBSTR* source)
    {
        UInt32 text;
        text = *(UInt32*)source;
        if (text == 0)
        {
            return null;
        }

        Char* copy;
        if (text != 0)
        {
            copy = SysAllocStringByteLen(*(Byte**)source, SysStringByteLen((Char*)text));
        }
        else
        {
            copy = SysAllocStringByteLen(null, 0u);
        }

        return copy;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe Boolean CComBSTRIsNull(ATL.CComBSTR* text)
    {
        return *(void**)text == null;
    }

    /// <summary>
    /// The destination's type field is zeroed first so VariantCopy treats it as empty. On failure
    /// the destination is marked with type 10 and the failing code stored at offset 8 before the
    /// throw.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe ATL.CComVariant* ConstructCComVariantCopy(ATL.CComVariant* destination, ATL.CComVariant* varSrc)
    {
        *(UInt16*)destination = 0;
        Int32 hresult;
        hresult = VariantCopy((tagVARIANT*)destination, (tagVARIANT*)varSrc);
        if (hresult < 0)
        {
            *(UInt16*)destination = 10;
            *(Int32*)((byte*)destination + 8) = hresult;
            AtlThrowImpl(hresult);
        }

        return destination;
    }

    /// <summary>
    /// Returns VariantCopy's result without checking it, unlike CComVariantInternalCopy below.
    /// </summary>
    internal static unsafe Int32 CComVariantCopy(ATL.CComVariant* variant, tagVARIANT* pSrc)
    {
        return VariantCopy((tagVARIANT*)variant, pSrc);
    }

    internal static unsafe void CComVariantInternalCopy(ATL.CComVariant* variant, tagVARIANT* pSrc)
    {
        Int32 hresult;
        hresult = VariantCopy((tagVARIANT*)variant, pSrc);
        if (hresult < 0)
        {
            *(UInt16*)variant = 10;
            *(Int32*)((byte*)variant + 8) = hresult;
            AtlThrowImpl(hresult);
        }
    }

    /// <summary>
    /// Copies the 64-bit span value as a single unit.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe ATL.CFileTimeSpan* ConstructCFileTimeSpanCopy(ATL.CFileTimeSpan* destination, ATL.CFileTimeSpan* span)
    {
        *(Int64*)destination = *(Int64*)span;
        return destination;
    }

    /// <summary>
    /// Returns 1 when bit 0 of the mode word at offset 24 is clear and 0 when it is set; a word of
    /// 1 gives 0, a word of 0 or 2 gives 1.
    /// </summary>
    internal static unsafe Int32 IsStoring(CArchive* archive)
    {
        return (~*(Int32*)((byte*)archive + 24)) & 1;
    }

    /// <summary>
    /// Only the string member at offset 20 is constructed; no other field of the source is copied.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe CArchive* ConstructCArchiveCopy(CArchive* destination, CArchive* arSrc)
    {
        ConstructCStringT((ATL.CStringT_MFC*)((byte*)destination + 20));
        return destination;
    }

    /// <summary>
    /// Any short read, including reading zero bytes of a nonzero request, throws an archive
    /// exception with code 3.
    /// </summary>
    internal static unsafe void EnsureRead(CArchive* aThis, void* lpBuf, UInt32 nCount)
    {
        if (CArchiveRead(aThis, lpBuf, nCount) != nCount)
        {
            AfxThrowArchiveException(3, null);
        }
    }

    /// <summary>
    /// Copies nothing and returns the destination as it is.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe CDumpContext* ConstructCDumpContextCopy(CDumpContext* destination, CDumpContext* dcSrc)
    {
        return destination;
    }

    /// <summary>
    /// Copy constructor that takes ownership: the handle passes to the destination and the source
    /// is left null, so only one wrapper will close it.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe ATL.CHandle* ConstructCHandleCopy(ATL.CHandle* destination, ATL.CHandle* h)
    {
        void* handle = *(void**)h;
        *(void**)h = null;
        *(void**)destination = handle;
        return destination;
    }

    /// <summary>
    /// Replaces the stored handle; nothing here closes the one held before.
    /// </summary>
    internal static unsafe void CHandleAttach(ATL.CHandle* wrapper, void* h)
    {
        *(void**)wrapper = h;
    }

    /// <summary>
    /// Hands the handle to the caller and nulls the wrapper, so the wrapper no longer refers to it.
    /// </summary>
    internal static unsafe void* CHandleDetach(ATL.CHandle* wrapper)
    {
        void* handle = *(void**)wrapper;
        *(void**)wrapper = null;
        return handle;
    }

    internal static unsafe ATL.CAtlReleaseManagedClassFactories* ConstructCAtlReleaseManagedClassFactories(ATL.CAtlReleaseManagedClassFactories* aThis)
    {
        return aThis;
    }

    internal static unsafe void RegisterReleaseManagedClassFactoriesAtExit()
    {
        // Registers the factory release routine to run at process exit.
        _atexit_m((delegate*<void>)(&DestroyAtlReleaseManagedClassFactories));
    }

    /// <summary>
    /// Copy constructor for a registry key that takes ownership: the handle, access flags and
    /// transaction manager move over and the source is emptied, so only the destination will close
    /// the key.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe ATL.CRegKey* ConstructCRegKeyCopy(ATL.CRegKey* destination, ATL.CRegKey* key)
    {
        UInt32 accessFlags;
        HKEY__* keyHandle;
        ATL.CAtlTransactionManager* transactionManager;
        accessFlags = *(UInt32*)((byte*)key + 4);
        transactionManager = *(ATL.CAtlTransactionManager**)((byte*)key + 8);
        keyHandle = *(HKEY__**)key;
        *(HKEY__**)key = null;
        *(UInt32*)((byte*)key + 4) = 0;
        *(UInt32*)((byte*)key + 8) = 0;
        *(HKEY__**)destination = keyHandle;
        *(UInt32*)((byte*)destination + 4) = accessFlags;
        *(ATL.CAtlTransactionManager**)((byte*)destination + 8) = transactionManager;
        return destination;
    }

    /// <summary>
    /// Returns the key handle and clears the handle, access flags and transaction manager, leaving
    /// the wrapper empty.
    /// </summary>
    internal static unsafe HKEY__* CRegKeyDetach(ATL.CRegKey* key)
    {
        HKEY__* keyHandle = *(HKEY__**)key;
        *(UInt32*)key = 0;
        *(UInt32*)((byte*)key + 4) = 0;
        *(UInt32*)((byte*)key + 8) = 0;
        return keyHandle;
    }

    /// <summary>
    /// Takes the new handle and resets the access flags and transaction manager to zero; the
    /// previous handle is overwritten, not closed.
    /// </summary>
    internal static unsafe void CRegKeyAttach(ATL.CRegKey* key, HKEY__* hKey)
    {
        *(HKEY__**)key = hKey;
        *(UInt32*)((byte*)key + 4) = 0;
        *(UInt32*)((byte*)key + 8) = 0;
    }

    /// <summary>
    /// Rejects a null module and one whose first field is not 44 with the same error code.
    /// Otherwise it clears the field at offset 28 and returns the result of initialising the
    /// section at offset 4.
    /// </summary>
    internal static unsafe Int32 AtlWinModuleInit(ATL._ATL_WIN_MODULE70* pWinModule)
    {
        if (pWinModule == null)
        {
            return -2147024809;
        }

        if (*(Int32*)pWinModule != 44)
        {
            return -2147024809;
        }

        *(UInt32*)((byte*)pWinModule + 28) = 0;
        return CComCriticalSectionInit((ATL.CComCriticalSection*)((byte*)pWinModule + 4));
    }

    internal static unsafe void EnsureStringManagerAtLoad()
    {
        // Touching the instance builds the string manager before the flag records that this has
        // happened.
        CAtlStringMgrGetInstance();
        g_StringManagerInitialized = true;
    }

    /// <summary>
    /// The payload of a plex block begins 8 bytes after its header.
    /// </summary>
    internal static unsafe void* CPlexData(CPlex* aThis)
    {
        return (void*)((byte*)aThis + 8);
    }

    /// <summary>
    /// These four routines copy two 4-byte fields, floats or ints, from source to destination.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe Gdiplus.SizeF* ConstructSizeFCopy(Gdiplus.SizeF* destination, Gdiplus.SizeF* size)
    {
        *(Single*)destination = *(Single*)size;
        *(Single*)((byte*)destination + 4) = *(Single*)((byte*)size + 4);
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe Gdiplus.Size* ConstructSizeCopy(Gdiplus.Size* destination, Gdiplus.Size* size)
    {
        *(Int32*)destination = *(Int32*)size;
        *(Int32*)((byte*)destination + 4) = *(Int32*)((byte*)size + 4);
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe Gdiplus.PointF* ConstructPointF(Gdiplus.PointF* destination, Gdiplus.PointF* point)
    {
        *(Single*)destination = *(Single*)point;
        *(Single*)((byte*)destination + 4) = *(Single*)((byte*)point + 4);
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe Gdiplus.Point* ConstructGdiplusPointCopy(Gdiplus.Point* destination, Gdiplus.Point* point)
    {
        *(Int32*)destination = *(Int32*)point;
        *(Int32*)((byte*)destination + 4) = *(Int32*)((byte*)point + 4);
        return destination;
    }

    /// <summary>
    /// The destination pointer is nulled before cloning so a failed clone leaves no stray pointer.
    /// The clone status is stored at offset 4 as the object's last status.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe Gdiplus.StringFormat* ConstructStringFormat(Gdiplus.StringFormat* destination, Gdiplus.StringFormat* source)
    {
        *(void**)destination = null;
        *(Int32*)((byte*)destination + 4) = (Int32)GdipCloneStringFormat(*(Gdiplus.GpStringFormat**)source, (Gdiplus.GpStringFormat**)destination);
        return destination;
    }

    internal static unsafe void SetNativePath(Gdiplus.GraphicsPath* path, Gdiplus.GpPath* nativePath)
    {
        *(Gdiplus.GpPath**)path = nativePath;
    }

    /// <summary>
    /// Only failures are recorded at offset 4, so a later Ok call keeps the most recent error
    /// visible; the status is returned either way.
    /// </summary>
    internal static unsafe Gdiplus.Status GraphicsPathSetStatus(Gdiplus.GraphicsPath* aThis, Gdiplus.Status status)
    {
        Gdiplus.Status result;
        if (status == Gdiplus.Status.Ok)
        {
            result = Gdiplus.Status.Ok;
        }
        else
        {
            *(Int32*)((byte*)aThis + 4) = (Int32)status;
            result = status;
        }

        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe Boolean InitializeCImageStatics()
    {
        ConstructStaticInitGDIPlus();
        ConstructStaticDCCache();
        return true;
    }

    /// <summary>
    /// Clears the token at offset 0 and the fields at 28 and 32 before initialising the section at
    /// offset 4. An initialisation failure is stored folded at offset 32 instead of being thrown.
    /// </summary>
    internal static unsafe ATL.CImage.CInitGDIPlus* ConstructCInitGDIPlus(ATL.CImage.CInitGDIPlus* initializer)
    {
        *(Int32*)initializer = 0;
        *(UInt32*)((byte*)initializer + 28) = 0;
        *(Int32*)((byte*)initializer + 32) = 0;
        if (InitializeCriticalSectionEx((_RTL_CRITICAL_SECTION*)((byte*)initializer + 4), 0u, 0u) == 0)
        {
            UInt32 lastError;
            lastError = GetLastError();
            Int32 errorCode;
            if ((Int32)lastError <= 0)
            {
                errorCode = (Int32)lastError;
            }
            else
            {
                errorCode = (Int32)lastError & 0xffff | unchecked((Int32)(0x80070000));
            }

            *(Int32*)((byte*)initializer + 32) = errorCode;
        }

        return initializer;
    }

    /// <summary>
    /// ReleaseGDIPlus enters the section, so it must run before the section is deleted.
    /// </summary>
    internal static unsafe void DestroyCInitGDIPlus(ATL.CImage.CInitGDIPlus* initializer)
    {
        ReleaseGDIPlus(initializer);
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)initializer + 4));
    }

    /// <summary>
    /// Under the section, shuts down only when a token is held and then zeroes it, so a second call
    /// finds no token and skips the shutdown.
    /// </summary>
    internal static unsafe void ReleaseGDIPlus(ATL.CImage.CInitGDIPlus* initializer)
    {
        UInt32 token;
        _RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)initializer + 4);
        EnterCriticalSection(section);
        token = *(UInt32*)initializer;
        if (token != 0)
        {
            GdiplusShutdown(token);
        }

        *(UInt32*)initializer = 0;
        LeaveCriticalSection(section);
    }

    /// <summary>
    /// All four DC slots start empty so DestroyCDCCache can tell used slots from unused ones.
    /// </summary>
    internal static unsafe ATL.CImage.CDCCache* ConstructCDCCache(ATL.CImage.CDCCache* cache)
    {
        *(UInt32*)cache = 0;
        *(UInt32*)((byte*)cache + 4) = 0;
        *(UInt32*)((byte*)cache + 8) = 0;
        *(UInt32*)((byte*)cache + 12) = 0;
        return cache;
    }

    internal static unsafe void DestroyCDCCache(ATL.CImage.CDCCache* cache)
    {
        Int32 index;
        index = 0;
        // The cache always holds exactly four DC slots (offsets 0, 4, 8 and 12), matching the four
        // fields zeroed in ConstructCDCCache; empty slots stay zero and are skipped rather than passed to
        // DeleteDC.
        do
        {
            UInt32 dcHandle;
            dcHandle = *(UInt32*)((byte*)cache + index * 4);
            if (dcHandle != 0)
            {
                DeleteDC((HDC__*)dcHandle);
            }

            index = index + 1;
        } while (index < 4);
    }

    /// <summary>
    /// Negative results are errors and go to _com_issue_error; zero and positive results return
    /// normally.
    /// </summary>
    internal static void CheckError(Int32 hr)
    {
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
    }

    /// <summary>
    /// Copies share the source's data block rather than duplicating it; the count at offset 8 of
    /// that block is raised atomically, and a null source yields a null copy.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe _bstr_t* ConstructBstrCopy(_bstr_t* destination, _bstr_t* source)
    {
        Byte* data;
        data = *(Byte**)source;
        *(Byte**)destination = data;
        if (data != null)
        {
            InterlockedIncrement((Int32*)(data + 8));
        }

        return destination;
    }

    internal static unsafe void BstrAddRef(_bstr_t* text)
    {
        UInt32 data;
        data = *(UInt32*)text;
        if (data != 0)
        {
            InterlockedIncrement((Int32*)(data + 8u));
        }
    }

    /// <summary>
    /// Returns the count as read back after the atomic increment.
    /// </summary>
    internal static unsafe UInt32 BstrDataAddRef(_bstr_t.Data_t* data)
    {
        Int32* referenceCount;
        referenceCount = (Int32*)((byte*)data + 8);
        InterlockedIncrement(referenceCount);
        return *(UInt32*)referenceCount;
    }

    /// <summary>
    /// VariantInit leaves the destination empty before VariantCopy writes into it; a negative
    /// result is reported through _com_issue_error.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe _variant_t* ConstructVariantCopy(_variant_t* destination, _variant_t* varSrc)
    {
        Int32 hresult;
        VariantInit((tagVARIANT*)destination);
        hresult = VariantCopy((tagVARIANT*)destination, (tagVARIANT*)varSrc);
        if (hresult < 0)
        {
            _com_issue_error(hresult);
        }

        return destination;
    }

    /// <summary>
    /// Both routines defer to the runtime's exception pointer helpers, which manage the shared
    /// reference.
    /// </summary>
    internal static unsafe void DestroyExceptionPtr(std.exception_ptr* aThis)
    {
        __ExceptionPtrDestroy((void*)aThis);
    }

    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe std.exception_ptr* ConstructExceptionPtrCopy(std.exception_ptr* destination, std.exception_ptr* other)
    {
        __ExceptionPtrCopy((void*)destination, (void*)other);
        return destination;
    }

    /// <summary>
    /// A copied container starts with its first field zeroed instead of sharing the source's.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe std._Container_base12* ConstructContainerBaseCopy(std._Container_base12* destination, std._Container_base12* source)
    {
        *(UInt32*)destination = 0;
        return destination;
    }

    /// <summary>
    /// A null parent leaves the iterator unchanged; otherwise it takes the parent's first field.
    /// </summary>
    internal static unsafe void IteratorBaseAdopt(std._Iterator_base12* iterator, std._Container_base12* _Parent)
    {
        if (_Parent != null)
        {
            *(void**)iterator = *(void**)_Parent;
        }
    }

    /// <summary>
    /// Returns the destination without copying any field from the source.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe std.mt* dwm(std.mt* destination, std.mt* source)
    {
        return destination;
    }

    /// <summary>
    /// GetPluginTypeTag and GetPluginType both return the same global g_PluginType.
    /// </summary>
    internal static HPCPlugin.HPCPluginTypeTag GetPluginTypeTag()
    {
        return g_PluginType;
    }

    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe std.nb* dwp(std.nb* destination, std.nb* source)
    {
        return destination;
    }

    /// <summary>
    /// Delegates to the creation routine below and returns its plugin pointer.
    /// </summary>
    internal static unsafe HPCPlugin.CPluginAPI* CPluginObjectConstructor()
    {
        return CreateSharePoint365();
    }

    internal static HPCPlugin.HPCPluginTypeTag GetPluginType()
    {
        return g_PluginType;
    }

    /// <summary>
    /// Every id is reported as configurable.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static Boolean IsConfigurable(UInt32 id)
    {
        return true;
    }

    internal static unsafe void SetWorkingDirectory(Char* directory)
    {
        SharePoint365SetWorkingDirectory(directory);
    }

    /// <summary>
    /// Allocates 0x114 (276) bytes. If construction throws, the flag is still false and the finally
    /// block frees the memory with the same size. A null allocation skips construction and returns
    /// null.
    /// </summary>
    internal static unsafe HPCPlugin.CPluginAPI* CreateSharePoint365()
    {
        HPCPlugin.CHPCSharePoint365* memory;
        HPCPlugin.CHPCSharePoint365* plugin;
        Boolean constructed = false;
        memory = (HPCPlugin.CHPCSharePoint365*)@new(0x114u);
        try
        {
            if (memory != null)
            {
                plugin = ConstructSharePoint365(memory);
            }
            else
            {
                plugin = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory, 0x114u);
            }
        }

        return (HPCPlugin.CPluginAPI*)plugin;
    }

    /// <summary>
    /// Index must satisfy 0 &lt;= nIndex &lt; count (offset 4). With count 3, index 2 returns the
    /// data pointer plus two 16-bit elements, while index 3 or -1 raises exception 0xc000008c with
    /// flags 1.
    /// </summary>
    internal static unsafe UInt16* CSimpleArrayAt(ATL.CSimpleArray* InString, Int32 nIndex)
    {
        Int32 count;
        count = *(Int32*)((byte*)InString + 4);
        if (nIndex >= 0 && nIndex < count)
        {
            return *(UInt16**)InString + nIndex;
        }

        RaiseException(0xc000008cu, 1u, 0u, null);
        return null;
    }

    /// <summary>
    /// Frees the buffer only when one exists, then zeroes the count and the field at offset 8 in
    /// every case, so calling it on an empty array is harmless.
    /// </summary>
    internal static unsafe void CSimpleArrayRemoveAll(ATL.CSimpleArray* array)
    {
        UInt16* data;
        data = *(UInt16**)array;
        if (data != null)
        {
            free((void*)data);
            *(UInt16**)array = null;
        }

        *(Int32*)((byte*)array + 4) = 0;
        *(UInt32*)((byte*)array + 8) = 0;
    }

    internal static unsafe Int32 CSimpleArrayGetSize(ATL.CSimpleArray* InString)
    {
        return *(Int32*)((byte*)InString + 4);
    }

    /// <summary>
    /// Starts with no buffer and both counters zero, the state CSimpleArrayRemoveAll also leaves
    /// behind.
    /// </summary>
    internal static unsafe ATL.CSimpleArray* ConstructCSimpleArray(ATL.CSimpleArray* InString)
    {
        *(UInt32*)InString = 0;
        *(UInt32*)((byte*)InString + 4) = 0;
        *(UInt32*)((byte*)InString + 8) = 0;
        return InString;
    }

    /// <summary>
    /// Each trace category constructor ignores its name and returns the object untouched.
    /// </summary>
    internal static unsafe ATL.CTraceCategoryEx_General* ConstructTraceCategoryGeneral(ATL.CTraceCategoryEx_General* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_COM* ConstructTraceCategoryCOM(ATL.CTraceCategoryEx_COM* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_QI* ConstructTraceCategoryQI(ATL.CTraceCategoryEx_QI* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Registrar* ConstructTraceCategoryRegistrar(ATL.CTraceCategoryEx_Registrar* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Refcount* ConstructTraceCategoryRefcount(ATL.CTraceCategoryEx_Refcount* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Windowing* ConstructTraceCategoryWindowing(ATL.CTraceCategoryEx_Windowing* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Controls* ConstructTraceCategoryControls(ATL.CTraceCategoryEx_Controls* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Hosting* ConstructTraceCategoryHosting(ATL.CTraceCategoryEx_Hosting* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_DBClient* ConstructTraceCategoryDBClient(ATL.CTraceCategoryEx_DBClient* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_DBProvider* ConstructTraceCategoryDBProvider(ATL.CTraceCategoryEx_DBProvider* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Snapin* ConstructTraceCategorySnapin(ATL.CTraceCategoryEx_Snapin* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_NotImpl* ConstructTraceCategoryNotImpl(ATL.CTraceCategoryEx_NotImpl* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Allocation* ConstructTraceCategoryAllocation(ATL.CTraceCategoryEx_Allocation* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Exception* ConstructTraceCategoryException(ATL.CTraceCategoryEx_Exception* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Time* ConstructTraceCategoryTime(ATL.CTraceCategoryEx_Time* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Cache* ConstructTraceCategoryCache(ATL.CTraceCategoryEx_Cache* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Stencil* ConstructTraceCategoryStencil(ATL.CTraceCategoryEx_Stencil* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_String* ConstructTraceCategoryString(ATL.CTraceCategoryEx_String* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Map* ConstructTraceCategoryMap(ATL.CTraceCategoryEx_Map* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Util* ConstructTraceCategoryUtil(ATL.CTraceCategoryEx_Util* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Security* ConstructTraceCategorySecurity(ATL.CTraceCategoryEx_Security* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_Sync* ConstructTraceCategorySync(ATL.CTraceCategoryEx_Sync* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe ATL.CTraceCategoryEx_ISAPI* ConstructTraceCategoryISAPI(ATL.CTraceCategoryEx_ISAPI* aThis, Char* pszCategoryName)
    {
        return aThis;
    }

    internal static unsafe void DestroyCSimpleArray(ATL.CSimpleArray* array)
    {
        CSimpleArrayRemoveAll(array);
    }

    /// <summary>
    /// Throws on a null source list; otherwise walks it from the head (offset 4) and appends each
    /// node's element (node offset 8) to list in head-to-tail order.
    /// </summary>
    internal static unsafe void CListAddTail(CList* list, CList* pNewList)
    {
        if (pNewList == null)
        {
            AfxThrowInvalidArgException();
        }

        __POSITION* position = *(__POSITION**)((byte*)pNewList + 4);
        if (position != null)
        {
            do
            {
                CList.CNode* node = (CList.CNode*)position;
                // The next link is read before appending, so the walk relies only on the source
                // node, not on anything the append changes.
                position = *(__POSITION**)position;
                CListAddTail(list, (UInt32*)((byte*)node + 8));
            } while (position != null);
        }
    }

    /// <summary>
    /// Zeroes the head, tail, count and free-list fields, then frees the block chain at offset 20
    /// before clearing that pointer; the chain pointer is read before it is zeroed.
    /// </summary>
    internal static unsafe void CListRemoveAll(CList* aThis)
    {
        CList.CNode* node;
        node = *(CList.CNode**)((byte*)aThis + 4);
        if (node != null)
        {
            do
            {
                node = *(CList.CNode**)node;
            } while (node != null);
        }
        *(UInt32*)((byte*)aThis + 12) = 0;
        *(UInt32*)((byte*)aThis + 16) = 0;
        *(UInt32*)((byte*)aThis + 8) = 0;
        *(UInt32*)((byte*)aThis + 4) = 0;
        CPlexFreeDataChain(*(CPlex**)((byte*)aThis + 20));
        *(UInt32*)((byte*)aThis + 20) = 0;
    }

    /// <summary>
    /// Only the string at the start of the tab info object needs destroying.
    /// </summary>
    internal static unsafe void DestroyCMFCRestoredTabInfo(CMFCRestoredTabInfo* tabInfo)
    {
        DestroyCStringT((ATL.CStringT_MFC*)tabInfo);
    }

    internal static unsafe __POSITION* GetHeadPosition(CList* aThis)
    {
        return *(__POSITION**)((byte*)aThis + 4);
    }

    /// <summary>
    /// Moves rPosition to the next node (its first field) and returns the element stored at offset
    /// 8 of the current one; past the tail rPosition becomes null, which ends a loop started with
    /// GetHeadPosition.
    /// </summary>
    internal static unsafe UInt32* CListGetNext(CList* aThis, __POSITION** rPosition)
    {
        CList.CNode* node = *(CList.CNode**)rPosition;
        *rPosition = *(__POSITION**)node;
        return (UInt32*)((byte*)node + 8);
    }
}
