using System.Runtime.InteropServices;

internal partial class Module1 {
    private const uint WM_CLOSE = 0x10u;
    private const uint WM_ERASEBKGND = 0x14u;
    private const uint WM_CTLCOLOR = 0x19u;
    private const uint WM_MEASUREITEM = 0x2Cu;
    private const uint WM_GETDLGCODE = 0x87u;
    private const uint WM_COMMAND = 0x111u;
    private const uint WM_LBUTTONUP = 0x202u;
    private const uint WM_MOUSELEAVE = 0x2A3u;
    private const uint BM_GETCHECK = 240u;
    private const uint BM_SETCHECK = 241u;
    private const uint BN_CLICKED = 0u;
    /// <summary>
    /// The faces of the owner-drawn controls (COLORREF): enabled, hovered and disabled.
    /// </summary>
    private const uint FaceColor = 0xD77800u;
    private const uint HoverColor = 0x9E5A00u;
    private const uint DisabledColor = 0xCCCCCCu;

    private static readonly unsafe AFX_MSGMAP* s_buttonMap = AfxMessageMap(
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPButton*, uint, int, int>)&dik),
        AfxEntry(WM_GETDLGCODE, 0u, 0u, AfxSig.AfxSig_u_v, (void*)(delegate*<COneHPButton*, uint>)&dim));
    private static readonly unsafe AFX_MSGMAP* s_checkBoxMap = AfxMessageMap(
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPCheckBox*, uint, int, int>)&djx),
        AfxEntry(BM_SETCHECK, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPCheckBox*, uint, int, int>)&dka),
        AfxEntry(BM_GETCHECK, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPCheckBox*, uint, int, int>)&dkb),
        AfxEntry(WM_ERASEBKGND, 0u, 0u, AfxSig.AfxSig_bD, (void*)(delegate*<COneHPCheckBox*, CDC*, int>)&djz));
    private static readonly unsafe AFX_MSGMAP* s_comboBoxMap = AfxMessageMap(
        AfxEntry(WM_CTLCOLOR, 0u, 0u, AfxSig.AfxSig_hDWw, (void*)(delegate*<COneHPComboBox*, CDC*, CWnd*, uint, HBRUSH__*>)&dkz),
        AfxEntry(WM_ERASEBKGND, 0u, 0u, AfxSig.AfxSig_bD, (void*)(delegate*<COneHPComboBox*, CDC*, int>)&dlb),
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPComboBox*, uint, int, int>)&dld),
        AfxEntry(WM_MEASUREITEM, 0u, 0u, AfxSig.AfxSig_vMEASUREITEM, (void*)(delegate*<COneHPComboBox*, tagMEASUREITEMSTRUCT*, void>)&dle));
    private static readonly unsafe AFX_MSGMAP* s_editMap = AfxMessageMap(
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPEdit*, uint, int, int>)&dnc));
    private static readonly unsafe AFX_MSGMAP* s_imgButtonMap = AfxMessageMap(
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPImgButton*, uint, int, int>)&dnv),
        AfxEntry(WM_ERASEBKGND, 0u, 0u, AfxSig.AfxSig_bD, (void*)(delegate*<COneHPImgButton*, CDC*, int>)&dnx));
    private static readonly unsafe AFX_MSGMAP* s_labelMap = AfxMessageMap();
    private static readonly unsafe AFX_MSGMAP* s_messageDlgMap = AfxMessageMap(
        AfxEntry(WM_COMMAND, BN_CLICKED, 1u, AfxSig.AfxSig_vv, (void*)(delegate*<COneHpMessageDlg*, void>)&dow),
        AfxEntry(WM_COMMAND, BN_CLICKED, (uint)IDC_MESSAGE_BUTTON2, AfxSig.AfxSig_vv, (void*)(delegate*<COneHpMessageDlg*, void>)&dph),
        AfxEntry(WM_COMMAND, BN_CLICKED, 2u, AfxSig.AfxSig_vv, (void*)(delegate*<COneHpMessageDlg*, void>)&dpa),
        AfxEntry(WM_CLOSE, 0u, 0u, AfxSig.AfxSig_vv, (void*)(delegate*<COneHpMessageDlg*, void>)&dpc),
        AfxEntry(WM_LBUTTONUP, 0u, 0u, AfxSig.AfxSig_vwp, (void*)(delegate*<COneHpMessageDlg*, uint, CPoint, void>)&dpg));

    /// <summary>
    /// Each class's table (+0 of its objects): its message map, and the members it overrides.
    /// </summary>
    internal static readonly unsafe void** s_buttonTable = AfxVtable((void*)(delegate*<COneHPButton*, AFX_MSGMAP*>)&did, null, null, null, null, null);
    internal static readonly unsafe void** s_checkBoxTable = AfxVtable((void*)(delegate*<COneHPCheckBox*, AFX_MSGMAP*>)&djn, null, null, null, null, null);
    internal static readonly unsafe void** s_comboBoxTable = AfxVtable((void*)(delegate*<COneHPComboBox*, AFX_MSGMAP*>)&dkq, null, null, null, (void*)(delegate*<COneHPComboBox*, void>)&dks, null);
    internal static readonly unsafe void** s_editTable = AfxVtable((void*)(delegate*<COneHPEdit*, AFX_MSGMAP*>)&dmr, null, null, null, (void*)(delegate*<COneHPEdit*, void>)&dmt, null);
    internal static readonly unsafe void** s_imgButtonTable = AfxVtable((void*)(delegate*<COneHPImgButton*, AFX_MSGMAP*>)&dnn, null, null, null, null, null);
    internal static readonly unsafe void** s_labelTable = AfxVtable((void*)(delegate*<COneHPLabel*, AFX_MSGMAP*>)&doe, null, null, null, null, null);
    internal static readonly unsafe void** s_messageDlgTable = AfxVtable((void*)(delegate*<COneHpMessageDlg*, AFX_MSGMAP*>)&dot, null, (void*)(delegate*<COneHpMessageDlg*, CDataExchange*, void>)&dos, (void*)(delegate*<COneHpMessageDlg*, tagMSG*, int>)&dpi, null, null);

    internal static unsafe AFX_MSGMAP* die() {
        return s_buttonMap;
    }

    internal static unsafe AFX_MSGMAP* djo() {
        return s_checkBoxMap;
    }

    internal static unsafe AFX_MSGMAP* dkr() {
        return s_comboBoxMap;
    }

    internal static unsafe AFX_MSGMAP* dms() {
        return s_editMap;
    }

    internal static unsafe AFX_MSGMAP* dno() {
        return s_imgButtonMap;
    }

    internal static unsafe AFX_MSGMAP* dof() {
        return s_labelMap;
    }

    internal static unsafe AFX_MSGMAP* dou() {
        return s_messageDlgMap;
    }

    /// <summary>
    /// Makes one of the plug-in's objects (its window objects and the plug-in itself): zeroed, with
    /// its class's table at +0.
    /// </summary>
    internal static unsafe T* ConstructWindowObject<T>(T* window, void** table) where T : unmanaged {
        for (int i = 0; i < sizeof(T); i++) {
            ((byte*)window)[i] = 0;
        }
        *(void***)window = table;
        return window;
    }

    /// <summary>
    /// A button's face: grey when disabled, darker while hovered, with a focus frame while it has
    /// the focus.
    /// </summary>
    private static unsafe void PaintButton(CWnd* button, CDC* pDC, bool hover) {
        CRect rect;
        dke(button, (tagRECT*)&rect);
        bool enabled = (efw(button) & 0x08000000u) == 0u;
        doj(pDC, !enabled ? DisabledColor : hover ? HoverColor : FaceColor);
        efp(dlw(pDC), GetStockObject(18));
        dli(pDC, dll(&rect));
        if (GetFocus() == dpn(button)) {
            dio(&rect, 3, 3);
            dki(pDC, dll(&rect));
        }
    }

    internal static unsafe void dii(COneHPButton* button, CDC* pDC) {
        PaintButton((CWnd*)button, pDC, *(int*)((byte*)button + 216) != 0);
    }

    internal static unsafe void dnt(COneHPImgButton* button, CDC* pDC) {
        PaintButton((CWnd*)button, pDC, *(int*)((byte*)button + 128) != 0);
    }

    /// <summary>
    /// A check box: a 13-pixel square at the left, white (grey when disabled), framed in the face
    /// colour while hovered, and filled in the face colour when checked.
    /// </summary>
    internal static unsafe void dju(COneHPCheckBox* checkBox, CDC* pDC) {
        CRect client;
        dke((CWnd*)checkBox, (tagRECT*)&client);
        bool enabled = (efw((CWnd*)checkBox) & 0x08000000u) == 0u;
        int top = (dlr(&client) - 13) / 2;
        doj(pDC, *(int*)((byte*)checkBox + 180) != 0 && enabled ? FaceColor : 0u);
        efp(dlw(pDC), GetStockObject(18));
        dln(pDC, 0, top, 13, 13, 0xF00021u);
        doj(pDC, enabled ? 0xFFFFFFu : DisabledColor);
        dln(pDC, 1, top + 1, 11, 11, 0xF00021u);
        if (*(byte*)((byte*)checkBox + 184) != 0) {
            doj(pDC, enabled ? FaceColor : 0x808080u);
            dln(pDC, 3, top + 3, 7, 7, 0xF00021u);
        }
    }
}
