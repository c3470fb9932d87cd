/*
 * Gives the plug-in's owner-drawn controls and message dialog their MFC-style message maps, class
 * tables and painting. Each static map pairs a message with a signature tag and the handler it
 * calls; command entries also carry a notification code and control id. Each class table puts its
 * GetMessageMap first and any overridden members in later slots. ConstructWindowObject zeroes a
 * new object and stores its class table at +0. PaintButton draws the shared face for plain and
 * image buttons from each object's hover flag. CheckBoxPaint draws the check box square from its
 * hover flag and checked byte.
 */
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
    /// <summary>
    /// In COLORREF's 0x00BBGGRR order, each channel of HoverColor is at or below FaceColor's (0x9E,
    /// 0x5A, 0x00 against 0xD7, 0x78, 0x00), which gives the darker hovered face.
    /// </summary>
    private const uint HoverColor = 0x9E5A00u;
    private const uint DisabledColor = 0xCCCCCCu;

    /// <summary>
    /// Each entry gives message, notification code, control id, signature tag and handler. The tag
    /// has to agree with the handler's function-pointer type, since it decides the arguments the
    /// handler is called with.
    /// </summary>
    private static readonly unsafe AFX_MSGMAP* s_buttonMap = AfxMessageMap(
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPButton*, uint, int, int>)&ButtonOnMouseLeave),
        AfxEntry(WM_GETDLGCODE, 0u, 0u, AfxSig.AfxSig_u_v, (void*)(delegate*<COneHPButton*, uint>)&ButtonOnGetDlgCode));
    private static readonly unsafe AFX_MSGMAP* s_checkBoxMap = AfxMessageMap(
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPCheckBox*, uint, int, int>)&CheckBoxOnMouseLeave),
        AfxEntry(BM_SETCHECK, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPCheckBox*, uint, int, int>)&CheckBoxOnSetCheck),
        AfxEntry(BM_GETCHECK, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPCheckBox*, uint, int, int>)&CheckBoxOnGetCheck),
        AfxEntry(WM_ERASEBKGND, 0u, 0u, AfxSig.AfxSig_bD, (void*)(delegate*<COneHPCheckBox*, CDC*, int>)&CheckBoxOnEraseBkgnd));
    private static readonly unsafe AFX_MSGMAP* s_comboBoxMap = AfxMessageMap(
        AfxEntry(WM_CTLCOLOR, 0u, 0u, AfxSig.AfxSig_hDWw, (void*)(delegate*<COneHPComboBox*, CDC*, CWnd*, uint, HBRUSH__*>)&ComboBoxOnCtlColor),
        AfxEntry(WM_ERASEBKGND, 0u, 0u, AfxSig.AfxSig_bD, (void*)(delegate*<COneHPComboBox*, CDC*, int>)&ComboBoxOnEraseBkgnd),
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPComboBox*, uint, int, int>)&ComboBoxOnMouseLeave),
        AfxEntry(WM_MEASUREITEM, 0u, 0u, AfxSig.AfxSig_vMEASUREITEM, (void*)(delegate*<COneHPComboBox*, tagMEASUREITEMSTRUCT*, void>)&ComboBoxMeasureItem));
    private static readonly unsafe AFX_MSGMAP* s_editMap = AfxMessageMap(
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPEdit*, uint, int, int>)&EditOnMouseLeave));
    private static readonly unsafe AFX_MSGMAP* s_imgButtonMap = AfxMessageMap(
        AfxEntry(WM_MOUSELEAVE, 0u, 0u, AfxSig.AfxSig_lwl, (void*)(delegate*<COneHPImgButton*, uint, int, int>)&ImgButtonOnMouseLeave),
        AfxEntry(WM_ERASEBKGND, 0u, 0u, AfxSig.AfxSig_bD, (void*)(delegate*<COneHPImgButton*, CDC*, int>)&ImgButtonOnEraseBkgnd));
    /// <summary>
    /// Empty: the label handles no messages of its own.
    /// </summary>
    private static readonly unsafe AFX_MSGMAP* s_labelMap = AfxMessageMap();
    /// <summary>
    /// The command entries match the IDD_MESSAGE template's buttons: id 1, IDC_MESSAGE_BUTTON2
    /// (1001) and id 2, each on BN_CLICKED.
    /// </summary>
    private static readonly unsafe AFX_MSGMAP* s_messageDlgMap = AfxMessageMap(
        AfxEntry(WM_COMMAND, BN_CLICKED, 1u, AfxSig.AfxSig_vv, (void*)(delegate*<COneHpMessageDlg*, void>)&MessageDlgOnBnClickedOk),
        AfxEntry(WM_COMMAND, BN_CLICKED, (uint)IDC_MESSAGE_BUTTON2, AfxSig.AfxSig_vv, (void*)(delegate*<COneHpMessageDlg*, void>)&MessageDlgOnBnClickedButton2),
        AfxEntry(WM_COMMAND, BN_CLICKED, 2u, AfxSig.AfxSig_vv, (void*)(delegate*<COneHpMessageDlg*, void>)&MessageDlgOnBnClickedCancel),
        AfxEntry(WM_CLOSE, 0u, 0u, AfxSig.AfxSig_vv, (void*)(delegate*<COneHpMessageDlg*, void>)&MessageDlgOnClose),
        AfxEntry(WM_LBUTTONUP, 0u, 0u, AfxSig.AfxSig_vwp, (void*)(delegate*<COneHpMessageDlg*, uint, CPoint, void>)&MessageDlgOnLButtonUp));

    /// <summary>
    /// Each class's table (+0 of its objects): its message map, and the members it overrides.
    /// </summary>
    internal static readonly unsafe void** s_buttonTable = AfxVtable((void*)(delegate*<COneHPButton*, AFX_MSGMAP*>)&ButtonGetMessageMap, null, null, null, null, null);
    internal static readonly unsafe void** s_checkBoxTable = AfxVtable((void*)(delegate*<COneHPCheckBox*, AFX_MSGMAP*>)&CheckBoxGetMessageMap, null, null, null, null, null);
    /// <summary>
    /// Slots follow one order, as the progress and message dialog tables fill them: message map,
    /// OnCommand, DoDataExchange, PreTranslateMessage, PreSubclassWindow, OnInitDialog. Besides the
    /// map, the combo box and edit override only the fifth.
    /// </summary>
    internal static readonly unsafe void** s_comboBoxTable = AfxVtable((void*)(delegate*<COneHPComboBox*, AFX_MSGMAP*>)&ComboBoxGetMessageMap, null, null, null, (void*)(delegate*<COneHPComboBox*, void>)&ComboBoxPreSubclassWindow, null);
    internal static readonly unsafe void** s_editTable = AfxVtable((void*)(delegate*<COneHPEdit*, AFX_MSGMAP*>)&EditGetMessageMap, null, null, null, (void*)(delegate*<COneHPEdit*, void>)&EditPreSubclassWindow, null);
    internal static readonly unsafe void** s_imgButtonTable = AfxVtable((void*)(delegate*<COneHPImgButton*, AFX_MSGMAP*>)&ImgButtonGetMessageMap, null, null, null, null, null);
    internal static readonly unsafe void** s_labelTable = AfxVtable((void*)(delegate*<COneHPLabel*, AFX_MSGMAP*>)&LabelGetMessageMap, null, null, null, null, null);
    internal static readonly unsafe void** s_messageDlgTable = AfxVtable((void*)(delegate*<COneHpMessageDlg*, AFX_MSGMAP*>)&MessageDlgGetMessageMap, null, (void*)(delegate*<COneHpMessageDlg*, CDataExchange*, void>)&MessageDlgDoDataExchange, (void*)(delegate*<COneHpMessageDlg*, tagMSG*, int>)&MessageDlgPreTranslateMessage, null, null);

    /// <summary>
    /// Each returns its class's static map. The maps are built once when the class initialises, so
    /// every call hands back the same pointer.
    /// </summary>
    internal static unsafe AFX_MSGMAP* ButtonGetThisMessageMap() {
        return s_buttonMap;
    }

    internal static unsafe AFX_MSGMAP* CheckBoxGetThisMessageMap() {
        return s_checkBoxMap;
    }

    internal static unsafe AFX_MSGMAP* ComboBoxGetThisMessageMap() {
        return s_comboBoxMap;
    }

    internal static unsafe AFX_MSGMAP* EditGetThisMessageMap() {
        return s_editMap;
    }

    internal static unsafe AFX_MSGMAP* ImgButtonGetThisMessageMap() {
        return s_imgButtonMap;
    }

    internal static unsafe AFX_MSGMAP* LabelGetThisMessageMap() {
        return s_labelMap;
    }

    internal static unsafe AFX_MSGMAP* MessageDlgGetThisMessageMap() {
        return s_messageDlgMap;
    }

    /// <summary>
    /// Makes one of the plug-in's objects (its window objects and the plug-in itself): zeroed, with
    /// its class's table at +0.
    /// </summary>
    internal static unsafe T* ConstructWindowObject<T>(T* window, void** table) where T : unmanaged {
        // sizeof(T) comes from the struct's declared Size, so the caller's block must be at least
        // that big. For COneHPButton that is 228 bytes, which clears its hover flag at +216 and
        // default-button flag at +224. The table is written after the zeroing, which would
        // otherwise wipe it.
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
        CWndGetClientRect(button, (tagRECT*)&rect);
        // 0x08000000 is the WS_DISABLED style bit.
        bool enabled = (CWndGetStyle(button) & 0x08000000u) == 0u;
        // Disabled wins over hover, so a disabled button under the mouse is still grey.
        CDCSetDCBrushColor(pDC, !enabled ? DisabledColor : hover ? HoverColor : FaceColor);
        // Stock object 18 is DC_BRUSH, which paints in the colour SetDCBrushColor has just set.
        CDCSelectGdiObject(GetSafeHdc(pDC), GetStockObject(18));
        CDCRectangle(pDC, CRectToRectPointer(&rect));
        if (GetFocus() == GetSafeHwnd(button)) {
            // The focus frame sits 3 pixels inside the face: a 120 by 32 client area gives a frame
            // from (3,3) to (117,29).
            DeflateRect(&rect, 3, 3);
            CDCDrawFocusRect(pDC, CRectToRectPointer(&rect));
        }
    }

    internal static unsafe void ButtonPaint(COneHPButton* button, CDC* pDC) {
        PaintButton((CWnd*)button, pDC, *(int*)((byte*)button + 216) != 0);
    }

    /// <summary>
    /// The image button keeps its hover flag at +128, the plain button at +216; both share
    /// PaintButton.
    /// </summary>
    internal static unsafe void ImgButtonPaint(COneHPImgButton* button, CDC* pDC) {
        PaintButton((CWnd*)button, pDC, *(int*)((byte*)button + 128) != 0);
    }

    /// <summary>
    /// A check box: a 13-pixel square at the left, white (grey when disabled), framed in the face
    /// colour while hovered, and filled in the face colour when checked.
    /// </summary>
    internal static unsafe void CheckBoxPaint(COneHPCheckBox* checkBox, CDC* pDC) {
        CRect client;
        CWndGetClientRect((CWnd*)checkBox, (tagRECT*)&client);
        bool enabled = (CWndGetStyle((CWnd*)checkBox) & 0x08000000u) == 0u;
        // Centres the 13-pixel square: a client height of 32 gives (32 - 13) / 2 = 9. A height of
        // 11 or less gives a negative top, and the square is clipped at the top.
        int top = (CRectHeight(&client) - 13) / 2;
        // The outer colour is FaceColor only when hovered (+180) and enabled, else black. 0xF00021
        // is PATCOPY, which fills with the selected brush.
        CDCSetDCBrushColor(pDC, *(int*)((byte*)checkBox + 180) != 0 && enabled ? FaceColor : 0u);
        CDCSelectGdiObject(GetSafeHdc(pDC), GetStockObject(18));
        CDCPatBlt(pDC, 0, top, 13, 13, 0xF00021u);
        CDCSetDCBrushColor(pDC, enabled ? 0xFFFFFFu : DisabledColor);
        // The 11 by 11 fill at offset 1 leaves a 1-pixel frame of the outer colour.
        CDCPatBlt(pDC, 1, top + 1, 11, 11, 0xF00021u);
        if (*(byte*)((byte*)checkBox + 184) != 0) {
            CDCSetDCBrushColor(pDC, enabled ? FaceColor : 0x808080u);
            // The 7 by 7 mark at offset 3 leaves a 2-pixel border of white, or grey, inside the
            // frame. When disabled, the mark is 0x808080 rather than the face colour.
            CDCPatBlt(pDC, 3, top + 3, 7, 7, 0xF00021u);
        }
    }
}
