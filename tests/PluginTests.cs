/*
 * Tests call the plugin's exported entry points and its interface table as a host would, checking
 * what the plugin reports and the state it keeps in module-wide statics. Objects are read at fixed
 * byte offsets. Interface methods are called through function pointers taken from the table at the
 * object's start, indexed by Module1's Api constants. The assembly disables parallel runs because
 * tests across the classes share Module1's static state.
 */
using HPCPlugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class PluginTests
{
    /// <summary>The text of a std::wstring, inline or on the heap.</summary>
    internal static string Text(std.wstring* str)
    {
        // A capacity above 7 means the text is on the heap behind the pointer at +0; otherwise it
        // is inline at +0. The length always comes from +16.
        char* characters = *(uint*)((byte*)str + 20) > 7 ? *(char**)str : (char*)str;
        return new string(characters, 0, *(int*)((byte*)str + 16));
    }

    [Fact]
    public void TheHostCreatesThePluginAndAsksWhatItIs()
    {
        CHPCSharePoint365* plugin = (CHPCSharePoint365*)Module1.CPluginObjectConstructor();
        Assert.True(plugin != null);
        Assert.Equal(HPCPluginTypeTag.HPC_PLUGIN_DESTINATION, Module1.GetPluginType());
        Assert.Equal(Module1.GetPluginType(), Module1.GetPluginTypeTag());
        Assert.True(Module1.IsConfigurable(1));
        fixed (char* directory = "/srv/capture/scans")
        {
            Module1.SetWorkingDirectory(directory);
        }
        Assert.Equal("/srv/capture/scans", Text(Module1.s_workingDirectory));
        // The module state holds the app object at +4, and that object must be the shared
        // s_theApp.
        Assert.True(*(CPlugin**)((byte*)Module1.AfxGetModuleState() + 4) == Module1.s_theApp);
    }

    [Fact]
    public void TheAppObjectStartsAndIsDestroyed()
    {
        CPlugin* app = (CPlugin*)Module1.ConstructWinApp((CWinApp*)Module1.@new(200u));
        Assert.Equal(1, Module1.PluginInitInstance(app));
        // Destroying an app clears the module state's app pointer.
        Module1.DestroyPlugin(app);
        Assert.True(*(CPlugin**)((byte*)Module1.AfxGetModuleState() + 4) == null);
        // The shared app is constructed again so that later tests, like the first one, find
        // s_theApp at +4 of the module state.
        Module1.ConstructWinApp((CWinApp*)Module1.s_theApp);
    }

    [Fact]
    public void ThePluginAnswersItsIdentityAndSettings()
    {
        CPluginAPI* plugin = Module1.CPluginObjectConstructor();
        // The first pointer-sized field of the plugin is its method table.
        void** table = *(void***)plugin;
        ((delegate*<CPluginAPI*, ushort, void>)table[Module1.ApiSetPluginId])(plugin, 513);
        Assert.Equal(513, ((delegate*<CPluginAPI*, ushort>)table[Module1.ApiGetPluginId])(plugin));
        Assert.Equal("SharePoint 365", new string(((delegate*<CPluginAPI*, char*>)table[Module1.ApiGetPluginNameFor])(plugin)));
        Assert.Equal(CHR_ENUM_FILE_TYPE.HR_FILE_LAST, ((delegate*<CPluginAPI*, CHR_ENUM_FILE_TYPE>)table[Module1.ApiGetFileType])(plugin));
        // The object also holds the same file type in its field at +20.
        Assert.Equal(CHR_ENUM_FILE_TYPE.HR_FILE_LAST, *(CHR_ENUM_FILE_TYPE*)((byte*)plugin + 20));
        CHPCSharePoint365Dlg* dialog = stackalloc CHPCSharePoint365Dlg[1];
        Module1.SetDialogLanguage(dialog, 0x0407);
        // The language id is stored at +168 of the dialog.
        Assert.Equal(0x0407u, *(uint*)((byte*)dialog + 168));
    }

    [Fact]
    public void PackageInfoIsEmptyForANewPluginAndThenWhatWasStored()
    {
        CPluginAPI* plugin = Module1.CPluginObjectConstructor();
        var getPackageInfo = (delegate*<CPluginAPI*, std.wstring*, std.wstring*, std.wstring*, std.wstring*, bool*, void>)(*(void***)plugin)[Module1.ApiGetPackageInfo];
        std.wstring* strings = stackalloc std.wstring[4];
        bool remember = true;
        for (int i = 0; i < 4; i++)
        {
            Module1.ConstructEmptyString(strings + i);
        }
        getPackageInfo(plugin, strings, strings + 1, strings + 2, strings + 3, &remember);
        Assert.Equal(new[] { "", "", "", "" }, new[] { Text(strings), Text(strings + 1), Text(strings + 2), Text(strings + 3) });
        // A new plugin reports four empty strings and sets the caller's flag to false, even though
        // it came in true.
        Assert.False(remember);

        string[] stored = { "https://example.invalid/sites/scans", "ann", "s3cret", "Shared Documents" };
        for (int i = 0; i < 4; i++)
        {
            fixed (char* text = stored[i])
            {
                // The four stored strings sit 24 bytes apart starting at +176, so the flag comes
                // right after them at +272.
                Module1.AssignString((std.wstring*)((byte*)plugin + 176 + 24 * i), text);
            }
        }
        *(bool*)((byte*)plugin + 272) = true;
        getPackageInfo(plugin, strings, strings + 1, strings + 2, strings + 3, &remember);
        Assert.Equal(stored, new[] { Text(strings), Text(strings + 1), Text(strings + 2), Text(strings + 3) });
        Assert.True(remember);
    }
}
