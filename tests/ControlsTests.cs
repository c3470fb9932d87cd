/*
 * Exercises the owner-drawn button, image button, check box, combo box, edit and message dialog
 * classes through Module1. Each object is built by New from its method table and then attached to
 * a real child window by Bind. Messages are sent to that window, and the tests check the object's
 * fields, the window record that FindWindow returns, and the pixels that Pixel reads back.
 */
using Xunit;

public unsafe class ControlsTests
{
    private const uint WM_MOUSELEAVE = 0x2A3u, WM_ERASEBKGND = 0x14u, BM_GETCHECK = 240u, BM_SETCHECK = 241u, WM_COMMAND = 273u;

    /// <summary>A dialog window with one child of the class, bound to the object as DDX_Control binds it.</summary>
    private static HWND__* Bind(CWnd* control, string className, int exStyle = 0, int width = 120, int height = 30)
    {
        // The parent uses the standard dialog class, and the child gets control id 100, which is
        // the id DDX_Control is asked to bind.
        HWND__* parent = Module1.CreateWindowExW(0, "#32770", 0, 300, 200, null, 0);
        HWND__* hwnd = Module1.CreateWindowExW(exStyle, className, 0x50010000, width, height, parent, 100);
        CWnd* dialog = (CWnd*)Module1.@new(84u);
        *(HWND__**)((byte*)dialog + 32) = parent;
        // The exchange block holds the dialog pointer in its second int, with zeros on either
        // side.
        int* exchange = stackalloc int[3] { 0, (int)dialog, 0 };
        Module1.DDX_Control((CDataExchange*)exchange, 100, control);
        return hwnd;
    }

    private static T* New<T>(void** table) where T : unmanaged
    {
        // The object is allocated at exactly sizeof(T) bytes, and its method table is installed
        // before any window is bound to it.
        return Module1.ConstructWindowObject((T*)Module1.@new((uint)sizeof(T)), table);
    }

    private static uint Pixel(HWND__* hwnd, int x, int y)
    {
        // The device context is released before returning, so repeated pixel reads do not hold a
        // DC open.
        HDC__* hdc = Module1.GetDC(hwnd);
        uint color = Module1.GetPixel(hdc, x, y);
        Module1.ReleaseDC(hwnd, hdc);
        return color;
    }

    [Fact]
    public void TheControlsAnswerTheirMessagesAndRepaintWhenEnabledOrDisabled()
    {
        COneHPButton* button = New<COneHPButton>(Module1.s_buttonTable);
        HWND__* hwnd = Bind((CWnd*)button, "Button");
        *(int*)((byte*)button + 216) = 1;
        // A flag of 1 at byte 216 must drop to 0 on mouse leave, and the window must be marked for
        // repaint.
        Assert.Equal(0, Module1.SendMessageW(hwnd, WM_MOUSELEAVE, 0u, 0));
        Assert.Equal(0, *(int*)((byte*)button + 216));
        Assert.True(Module1.FindWindow(hwnd).Invalid);
        Assert.Equal(0x2020, Module1.SendMessageW(hwnd, 0x87u, 0u, 0));
        // Disabling returns 0 and enabling returns nonzero; the pixel at (60,15) flips between the
        // two expected colours.
        Assert.Equal(0, Module1.ButtonEnableWindow(button, 0));
        Assert.Equal(0xCCCCCCu, Pixel(hwnd, 60, 15));
        Assert.NotEqual(0, Module1.ButtonEnableWindow(button, 1));
        Assert.Equal(0xD77800u, Pixel(hwnd, 60, 15));

        COneHPImgButton* image = New<COneHPImgButton>(Module1.s_imgButtonTable);
        hwnd = Bind((CWnd*)image, "Button");
        Module1.ImgButtonEnableWindow(image, 0);
        Assert.Equal(0xCCCCCCu, Pixel(hwnd, 60, 15));
        Assert.Equal(1, Module1.SendMessageW(hwnd, WM_ERASEBKGND, (uint)Module1.GetDC(hwnd), 0));

        COneHPCheckBox* checkBox = New<COneHPCheckBox>(Module1.s_checkBoxTable);
        hwnd = Bind((CWnd*)checkBox, "Button");
        Module1.SendMessageW(hwnd, BM_SETCHECK, 2u, 0);
        // A check state of 2 is stored as 1 in byte 184, and reading the check back gives 1.
        Assert.Equal(1, *((byte*)checkBox + 184));
        Assert.Equal(1, Module1.SendMessageW(hwnd, BM_GETCHECK, 0u, 0));
        Module1.CheckBoxEnableWindow(checkBox, 1);
        Assert.Equal(0xD77800u, Pixel(hwnd, 6, 15));
        Module1.SendMessageW(hwnd, BM_SETCHECK, 0u, 0);
        Module1.CheckBoxEnableWindow(checkBox, 0);
        Assert.Equal(0xCCCCCCu, Pixel(hwnd, 6, 15));

        COneHPComboBox* comboBox = New<COneHPComboBox>(Module1.s_comboBoxTable);
        hwnd = Bind((CWnd*)comboBox, "ComboBox");
        Assert.True(Module1.FindWindow(hwnd).ToolTips);
        Assert.Equal((int)Module1.GetStockObject(0), Module1.SendMessageW(hwnd, 0x134u, (uint)Module1.GetDC(hwnd), (int)hwnd));
        int* measure = stackalloc int[6];
        // The measure buffer is six ints, and the combo box must write a height of 20 into slot 4.
        Module1.SendMessageW(hwnd, 0x2Cu, 0u, (int)measure);
        Assert.Equal(20, measure[4]);
        // A combo box with no items reports a selection of -1.
        Assert.Equal(-1, Module1.GetCurSel((CComboBox*)comboBox));

        COneHPEdit* edit = New<COneHPEdit>(Module1.s_editTable);
        hwnd = Bind((CWnd*)edit, "Edit");
        *(int*)((byte*)edit + 176) = 1;
        Module1.SendMessageW(hwnd, WM_MOUSELEAVE, 0u, 0);
        Assert.Equal(0, *(int*)((byte*)edit + 176));
        Assert.True(Module1.FindWindow(hwnd).ToolTips);
    }

    [Fact]
    public void TheCheckBoxKeepsOneForAnyCheckAndMirrorsItsRectangleRightToLeft()
    {
        COneHPCheckBox* checkBox = New<COneHPCheckBox>(Module1.s_checkBoxTable);
        HWND__* hwnd = Bind((CWnd*)checkBox, "Button");
        Module1.CheckBoxSetCheck(checkBox, 2);
        // SetCheck(2) reads back as 1 from the object, while the window itself still records the
        // raw 2 it was sent.
        Assert.Equal(1, Module1.CheckBoxOnGetCheck(checkBox, 0u, 0));
        Assert.Equal(2, Module1.FindWindow(hwnd).State[BM_SETCHECK]);
        int* rect = stackalloc int[4];
        Module1.CheckBoxGetContentRect(checkBox, (CRect*)rect);
        // For a 120x30 window, right is 118 (120 minus 2) and bottom is 28 (30 minus 2).
        Assert.Equal(new[] { -1, 2, 118, 28 }, new[] { rect[0], rect[1], rect[2], rect[3] });

        COneHPCheckBox* rightToLeft = New<COneHPCheckBox>(Module1.s_checkBoxTable);
        // Extended style 0x400000 shifts the same rectangle one pixel right, giving left 0 and
        // right 119.
        Bind((CWnd*)rightToLeft, "Button", 0x400000);
        Module1.CheckBoxGetContentRect(rightToLeft, (CRect*)rect);
        Assert.Equal(new[] { 0, 2, 119, 28 }, new[] { rect[0], rect[1], rect[2], rect[3] });
    }

    [Fact]
    public void TheComboBoxSplitsItsTextAndArrowRectangles()
    {
        COneHPComboBox* comboBox = New<COneHPComboBox>(Module1.s_comboBoxTable);
        Bind((CWnd*)comboBox, "ComboBox", 0, 150, 24);
        int* rect = stackalloc int[4];
        Module1.ComboBoxGetTextRect(comboBox, (CRect*)rect);
        // For a 150x24 window, the text area ends at 118 and the arrow starts at 119, one pixel
        // later, and runs to 148 (150 minus 2).
        Assert.Equal(new[] { 2, 2, 118, 22 }, new[] { rect[0], rect[1], rect[2], rect[3] });
        Module1.ComboBoxGetArrowRect(comboBox, (CRect*)rect);
        Assert.Equal(new[] { 119, 2, 148, 22 }, new[] { rect[0], rect[1], rect[2], rect[3] });
    }

    [Theory]
    [InlineData(WM_COMMAND, 1u, 6)]
    [InlineData(WM_COMMAND, 1001u, 7)]
    [InlineData(WM_COMMAND, 2u, 2)]
    [InlineData(0x10u, 0u, 2)]
    public void TheMessageDialogEndsWithTheResultOfTheButtonPressed(uint message, uint wParam, int result)
    {
        // Bytes 416, 420 and 424 hold the results for command ids 1, 1001 and 2, and message 0x10
        // also yields the byte-424 result.
        COneHpMessageDlg* dialog = New<COneHpMessageDlg>(Module1.s_messageDlgTable);
        *(int*)((byte*)dialog + 416) = 6;
        *(int*)((byte*)dialog + 420) = 7;
        *(int*)((byte*)dialog + 424) = 2;
        HWND__* hwnd = Module1.CreateDialogFromTemplate((CDialog*)dialog, Module1.IDD_MESSAGE);
        HWND__* toolTip = Module1.CreateWindowExW(0, "tooltips_class32", 0, 0, 0, hwnd, 0);
        *(HWND__**)((byte*)dialog + 272) = toolTip;
        *((byte*)dialog + 208) = 1;
        Module1.SetCapture(hwnd);
        // Posted before the test message, so it is handled first while capture is held.
        Module1.PostMessageW(hwnd, 0x202u, 0u, 0);
        Module1.PostMessageW(hwnd, message, wParam, 0);
        Assert.Equal(result, Module1.RunModalLoop((CDialog*)dialog));
        // Ending the loop clears byte 208 and releases capture, and the tooltip records the
        // message that closed the dialog.
        Assert.Equal(0, *((byte*)dialog + 208));
        Assert.True(Module1.GetCapture() == null);
        Assert.Equal((int)message, Module1.FindWindow(toolTip).State[1031u]);
        Module1.DestroyWindow(hwnd);
    }
}
