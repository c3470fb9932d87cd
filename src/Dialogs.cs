internal partial class Module1 {
    internal const uint IDD_PROGRESS = 130u;
    internal const uint IDD_MESSAGE = 131u;
    internal const int IDC_MESSAGE_TEXT = 1000;
    internal const int IDC_MESSAGE_BUTTON2 = 1001;
    internal const int IDC_PROGRESS = 1018;

    /// <summary>
    /// The dialog templates: the dialog itself (style and client size) first, then each control
    /// with its window class, id, style and size.
    /// </summary>
    internal static readonly System.Collections.Generic.Dictionary<uint, (string Class, int Id, int Style, int Width, int Height)[]> DialogTemplates = new System.Collections.Generic.Dictionary<uint, (string Class, int Id, int Style, int Width, int Height)[]> {
        [IDD_PROGRESS] = new[] {
            ("#32770", 0, unchecked((int)0x80C80000), 300, 60),
            ("msctls_progress32", IDC_PROGRESS, 0, 280, 16),
        },
        [IDD_MESSAGE] = new[] {
            ("#32770", 0, unchecked((int)0x80C80000), 320, 140),
            ("Static", IDC_MESSAGE_TEXT, 0, 300, 60),
            ("Button", 1, 0x00010001, 90, 26),
            ("Button", IDC_MESSAGE_BUTTON2, 0x00010000, 90, 26),
            ("Button", 2, 0x00010000, 90, 26),
        },
    };
}
