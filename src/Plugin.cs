using System.Runtime.InteropServices;

internal partial class Module1 {
    /// <summary>
    /// The upload position: SharePointCallback stores it and the progress dialog shows it at each
    /// timer tick.
    /// </summary>
    internal static int g_TimerPos;
    /// <summary>
    /// Set once the module has made its default string manager.
    /// </summary>
    internal static bool g_StringManagerInitialized;
    /// <summary>
    /// What this plug-in is to the host: a destination that the scanned files are sent to.
    /// </summary>
    internal static HPCPlugin.HPCPluginTypeTag g_PluginType = HPCPlugin.HPCPluginTypeTag.HPC_PLUGIN_DESTINATION;
    /// <summary>
    /// The host's working directory, as SetWorkingDirectory hands it over.
    /// </summary>
    internal static unsafe std.wstring* s_workingDirectory;
    internal static unsafe CPlugin* s_theApp;
    /// <summary>
    /// The plug-in's CPluginAPI table, at +0 of each plug-in: the interface's own two members,
    /// then the five that the plug-in overrides.
    /// </summary>
    private static readonly unsafe void** s_pluginTable = PluginVtable();
    private static unsafe ATL.CStringT_ATL* s_pluginName;

    /// <summary>
    /// The module's start, as the DLL's static initialisers and DllMain run it when the host loads
    /// it: CImage's statics, the exit callback, the string manager, then the app object and its
    /// InitInstance. The app object is destroyed at exit.
    /// </summary>
    static unsafe Module1() {
        InitializeCImageStatics();
        RegisterReleaseManagedClassFactoriesAtExit();
        EnsureStringManagerAtLoad();
        s_theApp = (CPlugin*)ConstructWinApp((CWinApp*)@new((uint)sizeof(CPlugin)));
        PluginInitInstance(s_theApp);
        _atexit_m(&DestroyApp);
    }

    private static unsafe void DestroyApp() {
        DestroyPlugin(s_theApp);
    }

    private static unsafe void** PluginVtable() {
        void** table = (void**)Marshal.AllocHGlobal(7 * sizeof(void*));
        table[ApiDfp] = (delegate*<HPCPlugin.CPluginAPI*, uint, bool>)&dfp;
        table[ApiDfq] = (delegate*<HPCPlugin.CPluginAPI*, uint, void>)&dfq;
        table[ApiSetPluginId] = (delegate*<HPCPlugin.CHPCSharePoint365*, ushort, void>)&SetPluginId;
        table[ApiGetPluginId] = (delegate*<HPCPlugin.CHPCSharePoint365*, ushort>)&GetPluginId;
        table[ApiGetPluginNameFor] = (delegate*<HPCPlugin.CHPCSharePoint365*, char*>)&GetPluginNameFor;
        table[ApiGetFileType] = (delegate*<HPCPlugin.CHPCSharePoint365*, CHR_ENUM_FILE_TYPE>)&GetFileType;
        table[ApiGetPackageInfo] = (delegate*<HPCPlugin.CHPCSharePoint365*, std.wstring*, std.wstring*, std.wstring*, std.wstring*, bool*, void>)&GetPackageInfo;
        return table;
    }

    /// <summary>
    /// The plug-in's constructor. Every byte starts at zero (id +4, file type +20, remember flag
    /// +272), the plug-in's table goes at +0, and the four settings strings at +176, +200, +224
    /// and +248 start empty.
    /// </summary>
    internal static unsafe HPCPlugin.CHPCSharePoint365* ConstructSharePoint365(HPCPlugin.CHPCSharePoint365* plugin) {
        ConstructWindowObject(plugin, s_pluginTable);
        for (int offset = 176; offset <= 248; offset += 24) {
            ConstructEmptyString((std.wstring*)((byte*)plugin + offset));
        }
        return plugin;
    }

    /// <summary>
    /// The display name, loaded once from the plug-in's string table.
    /// </summary>
    internal static unsafe char* GetPluginName() {
        if (s_pluginName == null) {
            ATL.CStringT_ATL* name = ConstructString((ATL.CStringT_ATL*)@new(4u));
            LoadString(name, IDS_PLUGIN_NAME);
            s_pluginName = name;
        }
        return GetStringPointer((ATL.CSimpleStringT_ATL*)s_pluginName);
    }

    /// <summary>
    /// Keeps a copy of the host's working directory.
    /// </summary>
    internal static unsafe void SharePoint365SetWorkingDirectory(char* directory) {
        if (s_workingDirectory == null) {
            s_workingDirectory = ConstructEmptyString((std.wstring*)@new(24u));
        }
        AssignString(s_workingDirectory, directory);
    }
}
