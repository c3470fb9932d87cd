/*
 * Tests drive the progress dialog, its background thread and the director that feeds it, all on
 * Module1's simulated windows. Each window's State records the last value carried by each message.
 * The director is 20 bytes: the thread handle at +0, the dialog window at +4, the dialog object at
 * +8, and at +16 a flag byte that GetDirectorFlag reports. The dialog keeps its progress bar
 * window at +328. Updates from the upload callback arrive through the dialog's thread, so those
 * tests poll with short sleeps, while WM_COMMAND sent directly to the dialog takes effect at once.
 */
using System.Threading;
using Xunit;

public unsafe class ProgressTests
{
    private const uint WM_COMMAND = 273u, PBM_SETPOS = 1026u;

    private static int State(HWND__* hwnd, uint message)
    {
        int value;
        // A message the window never received leaves value at 0, so State returns 0 for it.
        Module1.FindWindow(hwnd).State.TryGetValue(message, out value);
        return value;
    }

    private static HWND__* Bar(CProgressDlg* dialog)
    {
        return *(HWND__**)((byte*)dialog + 328);
    }

    [Fact]
    public void AnUploadMovesTheBarUntilTheDirectorClosesTheDialog()
    {
        CProgressDlgDirector* director = Module1.ConstructProgressDlgDirector((CProgressDlgDirector*)Module1.@new(20u));
        Module1.StartProgressDialog(director);
        HWND__* window = *(HWND__**)((byte*)director + 4);
        CProgressDlg* dialog = *(CProgressDlg**)((byte*)director + 8);
        // The dialog thread is found through the handle the director holds at +0.
        Thread thread = Module1.s_threads[(System.IntPtr)(*(void**)director)];
        Assert.Equal(1, Module1.IsWindow(window));

        // The callback reports 42, and the loop polls up to 100 rounds of 20 ms for it to reach
        // the bar.
        Assert.Equal(1, Module1.SharePointCallback(3u, 42u));
        for (int i = 0; i < 100 && State(Bar(dialog), PBM_SETPOS) != 42; i++)
        {
            Thread.Sleep(20);
        }
        Assert.Equal(42, State(Bar(dialog), PBM_SETPOS));
        lock (Module1.s_user)
        {
            // While s_user is held, the new position is already recorded when SetPercent returns.
            Module1.ProgressDlgDirectorSetPercent(director, 70);
            Assert.Equal(70, State(Bar(dialog), PBM_SETPOS));
        }

        // By the time Close returns, the window is gone, the thread has ended and all three
        // pointer fields are null, while the flag stays false.
        Module1.ProgressDlgDirectorClose(director);
        Assert.Equal(0, Module1.IsWindow(window));
        Assert.False(thread.IsAlive);
        Assert.True(*(void**)director == null && *(void**)((byte*)director + 4) == null && *(void**)((byte*)director + 8) == null);
        Assert.False(Module1.GetDirectorFlag(director));
    }

    [Fact]
    public void ANewUploadStartsAtZeroAndADialogTheUserClosedLeavesItsThreadToTheDirector()
    {
        // This callback runs before any dialog exists.
        Module1.SharePointCallback(0u, 80u);
        CProgressDlgDirector* director = Module1.ConstructProgressDlgDirector((CProgressDlgDirector*)Module1.@new(20u));
        Module1.StartProgressDialog(director);
        CProgressDlg* dialog = *(CProgressDlg**)((byte*)director + 8);
        void* handle = *(void**)director;
        Thread thread = Module1.s_threads[(System.IntPtr)handle];
        Module1.ProgressDlgDirectorSetPercent(director, 55);
        // The 55 set directly does not stay; within the polling window the bar returns to 0.
        for (int i = 0; i < 100 && State(Bar(dialog), PBM_SETPOS) == 55; i++)
        {
            Thread.Sleep(20);
        }
        Assert.Equal(0, State(Bar(dialog), PBM_SETPOS));
        // 250 is above 100, and the bar ends at 100.
        Module1.SharePointCallback(0u, 250u);
        for (int i = 0; i < 100 && State(Bar(dialog), PBM_SETPOS) == 0; i++)
        {
            Thread.Sleep(20);
        }
        Assert.Equal(100, State(Bar(dialog), PBM_SETPOS));

        // Posting message 0x10 to the dialog window, as a user closing it would, ends the thread
        // without the director's help; afterwards the flag reads true and the handle is signaled.
        Module1.PostMessageW(*(HWND__**)((byte*)director + 4), 0x10u, 0u, 0);
        Assert.True(thread.Join(2000));
        Assert.True(Module1.GetDirectorFlag(director));
        Assert.Equal(0u, Module1.WaitForSingleObject(handle, 0u));
        // Close still takes the handle and clears +0, and CloseHandle on the old handle then
        // returns 0.
        Module1.ProgressDlgDirectorClose(director);
        Assert.True(*(void**)director == null);
        Assert.Equal(0, Module1.CloseHandle(handle));
    }

    [Fact]
    public void TheDialogCarriesOutItsCommandsAndPassesOthersOn()
    {
        CProgressDlg* dialog = Module1.ConstructProgressDlg((CProgressDlg*)Module1.@new(596u));
        HWND__* window = Module1.CreateDialogFromTemplate((CDialog*)dialog, Module1.IDD_PROGRESS);
        Assert.True(Bar(dialog) == Module1.GetDlgItem(window, Module1.IDC_PROGRESS));

        // Command 4321001 sets the bar to the lParam.
        Module1.SendMessageW(window, WM_COMMAND, 4321001u, 55);
        Assert.Equal(55, State(Bar(dialog), PBM_SETPOS));
        // Command 4321002 sends the bar message 1033 with the value 0x0000FF.
        Module1.SendMessageW(window, WM_COMMAND, 4321002u, 0);
        Assert.Equal(0x0000FF, State(Bar(dialog), 1033u));

        // 4321003 with a nonzero lParam sets flag byte +592, adds style bit 8, and sends 1034 with
        // 1 and 1035 with 75; an lParam of 0 undoes the flag, the style bit and 1034.
        Module1.SendMessageW(window, WM_COMMAND, 4321003u, 5);
        Assert.Equal(1, *((byte*)dialog + 592));
        Assert.Equal(8, Module1.GetWindowLongW(Bar(dialog), -16) & 8);
        Assert.Equal(new[] { 1, 75 }, new[] { State(Bar(dialog), 1034u), State(Bar(dialog), 1035u) });
        Module1.SendMessageW(window, WM_COMMAND, 4321003u, 0);
        Assert.Equal(0, *((byte*)dialog + 592));
        Assert.Equal(0, Module1.GetWindowLongW(Bar(dialog), -16) & 8);
        Assert.Equal(0, State(Bar(dialog), 1034u));

        // An id the dialog does not handle returns 0 and sets no dialog result.
        Assert.Equal(0, Module1.ProgressDlgOnCommand(dialog, 1234u, 0));
        Assert.Null(Module1.FindWindow(window).DialogResult);
        // 4321000 ends the dialog with result 1 and stops timer 1, so the KillTimer that follows
        // returns 0.
        Module1.SendMessageW(window, WM_COMMAND, 4321000u, 0);
        Assert.Equal(1, Module1.FindWindow(window).DialogResult);
        Assert.Equal(0, Module1.KillTimer(window, 1u));
        // Id 2 is handled as well, returning 1 and ending the dialog with result 2.
        Assert.Equal(1, Module1.ProgressDlgOnCommand(dialog, 2u, 0));
        Assert.Equal(2, Module1.FindWindow(window).DialogResult);
        Module1.DestroyWindow(window);
    }

    [Fact]
    public void TheDirectorSendsNothingWithoutADialogOrOnceStopped()
    {
        CProgressDlg* dialog = Module1.ConstructProgressDlg((CProgressDlg*)Module1.@new(596u));
        HWND__* window = Module1.CreateDialogFromTemplate((CDialog*)dialog, Module1.IDD_PROGRESS);
        Module1.KillTimer(window, 1u);
        CProgressDlgDirector* director = Module1.ConstructProgressDlgDirector((CProgressDlgDirector*)Module1.@new(20u));
        // No window is stored at +4 yet, so these calls send nothing.
        Module1.ProgressDlgDirectorSetPercent(director, 30);
        Module1.ProgressDlgDirectorSetMarquee(director, true);
        *(HWND__**)((byte*)director + 4) = window;
        *((byte*)director + 16) = 1;
        // While the flag byte at +16 is set, calls reach neither the message queue nor the bar.
        Assert.True(Module1.GetDirectorFlag(director));
        Module1.ProgressDlgDirectorSetPercent(director, 30);
        Module1.ProgressDlgDirectorSetMarquee(director, true);
        tagMSG msg;
        Assert.False(Module1.PeekMessage(&msg, 0));
        Assert.Equal(0, State(Bar(dialog), PBM_SETPOS));

        *((byte*)director + 16) = 0;
        // With the flag cleared, SetMarquee posts rather than sends: the queue holds WM_COMMAND
        // 4321003 with lParam 1, addressed to the dialog window.
        Module1.ProgressDlgDirectorSetMarquee(director, true);
        Assert.True(Module1.PeekMessage(&msg, 0));
        Assert.Equal(new[] { (int)window, (int)WM_COMMAND, 4321003, 1 }, new[] { ((int*)&msg)[0], ((int*)&msg)[1], ((int*)&msg)[2], ((int*)&msg)[3] });
        Module1.DestroyWindow(window);
    }
}
