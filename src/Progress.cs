using System.Runtime.InteropServices;

internal partial class Module1 {
    /// <summary>
    /// CProgressDlg's table: its message map, OnCommand (ProgressDlgOnCommand), DoDataExchange (ProgressDlgDoDataExchange) and
    /// OnInitDialog.
    /// </summary>
    private static readonly unsafe void** s_progressDlgTable = AfxVtable((void*)(delegate*<CProgressDlg*, AFX_MSGMAP*>)&ProgressDlgGetMessageMap, (void*)(delegate*<CProgressDlg*, uint, int, int>)&ProgressDlgOnCommand, (void*)(delegate*<CProgressDlg*, CDataExchange*, void>)&ProgressDlgDoDataExchange, null, null, (void*)(delegate*<CProgressDlg*, int>)&ProgressDlgInitDialog);
    private static readonly unsafe AFX_MSGMAP* s_progressDlgMap = AfxMessageMap(
        AfxEntry(0x113u, 0u, 0u, AfxSig.AfxSig_vw, (void*)(delegate*<CProgressDlg*, uint, void>)&ProgressDlgOnTimer));

    /// <summary>
    /// The timer whose ticks move the bar to g_TimerPos.
    /// </summary>
    private const uint ProgressTimerId = 1u;

    internal static unsafe AFX_MSGMAP* ProgressDlgGetThisMessageMap() {
        return s_progressDlgMap;
    }

    internal static unsafe CProgressDlg* ConstructProgressDlg(CProgressDlg* dialog) {
        return ConstructWindowObject(dialog, s_progressDlgTable);
    }

    /// <summary>
    /// OnInitDialog: the bar follows g_TimerPos from now on, every 100 ms.
    /// </summary>
    internal static unsafe int ProgressDlgInitDialog(CProgressDlg* dialog) {
        SetTimer(*(HWND__**)((byte*)dialog + 32), ProgressTimerId, 100u, null);
        return 1;
    }

    /// <summary>
    /// Command 4321000: the timer stops and the dialog ends.
    /// </summary>
    internal static unsafe void ProgressDlgClose(CProgressDlg* dialog) {
        CWndKillTimer((CWnd*)dialog, ProgressTimerId);
        CDialogEndDialog((CDialog*)dialog, 1);
    }

    /// <summary>
    /// Command 4321002: the bar turns red, as for an upload that failed.
    /// </summary>
    internal static unsafe void ProgressDlgSetBarRed(CProgressDlg* dialog) {
        SetBarColor((CProgressCtrl*)((byte*)dialog + 296), 0x0000FFu);
    }

    /// <summary>
    /// Command 4321001 and each timer tick: the bar's position.
    /// </summary>
    internal static unsafe void ProgressDlgSetPos(CProgressDlg* dialog, int nPos) {
        SetPos((CProgressCtrl*)((byte*)dialog + 296), nPos);
    }

    internal static unsafe void ProgressDlgDirectorWaitForThread(void* thread) {
        WaitForSingleObject(thread, uint.MaxValue);
    }

    internal static unsafe ProgressThreadInfo* ConstructProgressThreadInfo(ProgressThreadInfo* info) {
        for (int i = 0; i < sizeof(ProgressThreadInfo); i++) {
            ((byte*)info)[i] = 0;
        }
        return info;
    }

    /// <summary>
    /// Starts the progress dialog in a thread of its own and returns once its window exists: the
    /// thread handle is then at +0, the dialog's window at +4 and the dialog at +8. The upload
    /// starts at 0, and the thread object does not delete itself (m_bAutoDelete +40), so the
    /// handle stays the director's until ProgressDlgDirectorClose closes it.
    /// </summary>
    internal static unsafe void StartProgressDialog(CProgressDlgDirector* director) {
        g_TimerPos = 0;
        CWinThread* thread = AfxBeginThread(&ProgressThread, (byte*)director + 4, 0, 0u, 4u, null);
        *(void**)director = *(void**)((byte*)thread + 44);
        *(int*)((byte*)thread + 40) = 0;
        CWinThreadResumeThread(thread);
        while (*(void**)((byte*)director + 4) == null) {
            Sleep(1u);
        }
    }

    /// <summary>
    /// The progress dialog's thread. When the dialog has ended, the stop flag (+12) tells the
    /// director that no dialog takes its commands any more.
    /// </summary>
    private static unsafe uint ProgressThread(void* parameter) {
        ProgressThreadInfo* info = (ProgressThreadInfo*)parameter;
        CProgressDlg* dialog = ConstructProgressDlg((CProgressDlg*)@new((uint)sizeof(CProgressDlg)));
        *(CProgressDlg**)((byte*)info + 4) = dialog;
        HWND__* window = CreateDialogFromTemplate((CDialog*)dialog, IDD_PROGRESS);
        *(HWND__**)info = window;
        RunModalLoop((CDialog*)dialog);
        DestroyWindow(window);
        *(byte*)((byte*)info + 12) = 1;
        delete(dialog, (uint)sizeof(CProgressDlg));
        return 0u;
    }
}
