using System.Runtime.InteropServices;

namespace HPCPlugin
{
    /// <summary>
    /// The plug-in: its CPluginAPI table +0, id +4, file type +20, url +176, user name +200,
    /// password +224 and destination +248 (std::wstring each), remember flag +272.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 0x114)] internal struct CHPCSharePoint365 { }
}

/// <summary>The settings dialog: language +168.</summary>
[StructLayout(LayoutKind.Sequential, Size = 172)] internal struct CHPCSharePoint365Dlg { }
/// <summary>Hover +216, default-button flag +224.</summary>
[StructLayout(LayoutKind.Sequential, Size = 228)] internal struct COneHPButton { }
/// <summary>Hover +180, checked byte +184.</summary>
[StructLayout(LayoutKind.Sequential, Size = 188)] internal struct COneHPCheckBox { }
/// <summary>Hover +148.</summary>
[StructLayout(LayoutKind.Sequential, Size = 152)] internal struct COneHPComboBox { }
/// <summary>Hover +176.</summary>
[StructLayout(LayoutKind.Sequential, Size = 180)] internal struct COneHPEdit { }
/// <summary>Hover +128.</summary>
[StructLayout(LayoutKind.Sequential, Size = 132)] internal struct COneHPImgButton { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct COneHPLabel { }
/// <summary>Drag flag +208, tooltip window +272, the three results +416, +420, +424.</summary>
[StructLayout(LayoutKind.Sequential, Size = 428)] internal struct COneHpMessageDlg { }
/// <summary>The progress bar (CProgressCtrl) +296, its window +328, marquee flag +592.</summary>
[StructLayout(LayoutKind.Sequential, Size = 596)] internal struct CProgressDlg { }
/// <summary>Thread handle +0, then its ProgressThreadInfo +4.</summary>
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CProgressDlgDirector { }
/// <summary>Dialog window +0, dialog +4, +8, stop flag byte +12.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct ProgressThreadInfo { }
/// <summary>Flag +0, the Gdiplus.Graphics* whose transform it undoes +4.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AdjustForRTL { }
[StructLayout(LayoutKind.Sequential, Size = 200)] internal struct CPlugin { }
