// The start: the capture host that loads this plug-in can't be had, so this program does its part.
// It calls the plug-in's exports and, through the CPluginAPI table at +0 of the object that
// CPluginObjectConstructor returns, the calls the host makes on the plug-in object; it drives an
// upload's progress as the uploading thread does, and prints what comes back. With a file name as
// its argument, it also saves a disabled button, painted by the plug-in, as a PNG there.
using System;

internal static unsafe class Program
{
    /// <summary>
    /// Reads a std.wstring by its layout: length at +16 and capacity at +20. A capacity above 7
    /// means the characters are behind a pointer at +0; otherwise they are stored inline from +0,
    /// as in an empty string of capacity 7.
    /// </summary>
    private static string Text(std.wstring* str)
    {
        char* characters = *(uint*)((byte*)str + 20) > 7 ? *(char**)str : (char*)str;
        return new string(characters, 0, *(int*)((byte*)str + 16));
    }

    /// <summary>
    /// Follows director +8 to the dialog and dialog +328 to its bar window. With a null dialog or
    /// an unknown window, the line shows position 0, marquee off and the dialog closed.
    /// </summary>
    private static void PrintBar(string step, CProgressDlgDirector* director)
    {
        CProgressDlg* dialog = *(CProgressDlg**)((byte*)director + 8);
        HWND__* bar = dialog == null ? null : *(HWND__**)((byte*)dialog + 328);
        Module1.Window window = Module1.FindWindow(bar);
        int position = 0;
        window?.State.TryGetValue(1026u, out position);
        Console.WriteLine("{0,-28} bar position {1,3}, marquee style {2}, dialog {3}", step, position,
            window != null && (window.Style & 8) != 0 ? "on " : "off", window == null ? "closed" : "open");
    }

    private static void Main(string[] args)
    {
        HPCPlugin.CPluginAPI* plugin = Module1.CPluginObjectConstructor();
        void** table = *(void***)plugin;
        Console.WriteLine("plug-in type:     {0}", Module1.GetPluginType());
        Console.WriteLine("configurable:     {0}", Module1.IsConfigurable(1));
        fixed (char* directory = "/tmp/scans")
        {
            Module1.SetWorkingDirectory(directory);
        }
        ((delegate*<HPCPlugin.CPluginAPI*, ushort, void>)table[Module1.ApiSetPluginId])(plugin, 7);
        Console.WriteLine("id:               {0}", ((delegate*<HPCPlugin.CPluginAPI*, ushort>)table[Module1.ApiGetPluginId])(plugin));
        Console.WriteLine("name:             {0}", new string(((delegate*<HPCPlugin.CPluginAPI*, char*>)table[Module1.ApiGetPluginNameFor])(plugin)));
        Console.WriteLine("file type:        {0}", ((delegate*<HPCPlugin.CPluginAPI*, CHR_ENUM_FILE_TYPE>)table[Module1.ApiGetFileType])(plugin));
        std.wstring* strings = stackalloc std.wstring[4];
        bool remember;
        // stackalloc memory need not be zeroed, so each string first gets a valid empty state.
        // Text then has a length and buffer to read even for a string the plug-in leaves
        // untouched.
        for (int i = 0; i < 4; i++)
        {
            Module1.ConstructEmptyString(strings + i);
        }
        ((delegate*<HPCPlugin.CPluginAPI*, std.wstring*, std.wstring*, std.wstring*, std.wstring*, bool*, void>)table[Module1.ApiGetPackageInfo])(plugin, strings, strings + 1, strings + 2, strings + 3, &remember);
        Console.WriteLine("package info:     url '{0}', user '{1}', password '{2}', destination '{3}', remember {4}",
            Text(strings), Text(strings + 1), Text(strings + 2), Text(strings + 3), remember);

        // 20 bytes is CProgressDlgDirector's size. StartProgressDialog returns only once the
        // dialog window at +4 exists, so the first PrintBar finds an open dialog.
        CProgressDlgDirector* director = Module1.ConstructProgressDlgDirector((CProgressDlgDirector*)Module1.@new(20u));
        Module1.StartProgressDialog(director);
        PrintBar("started", director);
        // Each position goes to g_TimerPos, but the bar moves only on the dialog's 100 ms timer,
        // so the 250 ms wait lets at least two ticks pass before the bar is read.
        foreach (uint position in new uint[] { 10, 35 })
        {
            Module1.SharePointCallback(0, position);
            System.Threading.Thread.Sleep(250);
            PrintBar("callback " + position + ", a tick later", director);
        }
        Module1.ProgressDlgDirectorSetPercent(director, 60);
        PrintBar("director SetPercent 60", director);
        Module1.ProgressDlgDirectorSetMarquee(director, true);
        System.Threading.Thread.Sleep(100);
        PrintBar("director SetMarquee on", director);
        Module1.ProgressDlgDirectorSetMarquee(director, false);
        System.Threading.Thread.Sleep(100);
        PrintBar("director SetMarquee off", director);
        Module1.ProgressDlgDirectorSetPercent(director, 100);
        PrintBar("director SetPercent 100", director);
        Module1.ProgressDlgDirectorClose(director);
        PrintBar("director Close", director);
        // Prints whether Close left both the thread handle at +0 and the dialog window at +4 null.
        Console.WriteLine("director cleared: {0}", *(void**)director == null && *(void**)((byte*)director + 4) == null);

        if (args.Length > 0)
        {
            HWND__* parent = Module1.CreateWindowExW(0, "#32770", 0, 200, 100, null, 0);
            HWND__* hwnd = Module1.CreateWindowExW(0, "Button", 0x5001000B, 120, 32, parent, 1);
            // This 84-byte CWnd holds only the parent's handle at +32, the same offset
            // ProgressDlgInitDialog reads a dialog's window from.
            CWnd* dialog = (CWnd*)Module1.@new(84u);
            *(HWND__**)((byte*)dialog + 32) = parent;
            // A three-int block with the dialog pointer in the middle, handed to DDX_Control as
            // its CDataExchange.
            int* exchange = stackalloc int[3] { 0, (int)dialog, 0 };
            // The 228-byte button gets s_buttonTable at +0, and DDX_Control ties it to control id
            // 1, the button created above.
            COneHPButton* button = Module1.ConstructWindowObject((COneHPButton*)Module1.@new(228u), Module1.s_buttonTable);
            Module1.DDX_Control((CDataExchange*)exchange, 1, (CWnd*)button);
            // 0 asks for the disabled state, which PaintButton draws in DisabledColor while the
            // window has style bit 0x08000000.
            Module1.ButtonEnableWindow(button, 0);
            Console.WriteLine("disabled button saved: {0}", Module1.SaveWindowSurface(hwnd, args[0]));
        }
    }
}
