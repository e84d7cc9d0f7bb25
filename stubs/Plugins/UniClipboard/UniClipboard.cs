// Stand-in of the UniClipboard plug-in (global namespace): the device clipboard, here a string
// kept in the process.
public static class UniClipboard
{
    static string _text = "";

    public static void SetText(string str) { _text = str ?? ""; }
}
