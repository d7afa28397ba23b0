using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.WindowsAPICodePack.Shell;
using Xunit;

// Starts the desktop program in a fresh copy of its output folder, on the display that xvfb-run gives,
// and answers its windows with xdotool.
public class DesktopTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a fresh folder.
    /// </summary>
    readonly string d = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    string SettingsFile => Path.Combine(d, "propertyhell.0ph");

    public DesktopTests()
    {
        foreach (var f in new[] { "s.exe", "Microsoft.WindowsAPICodePack.Shell.dll", "lang/English.txt", "+/items.tsv" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(d, f)));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(d, f));
        }
    }

    void Settings(string file, string o0, string o1, string o2, string o3, string line1 = "")
        => File.WriteAllLines(Path.Combine(d, file), new[] { "h", line1, "", "", "", "", "", "", "", o0, o1, o2, o3 }, Encoding.Unicode);

    Process Start(string arg = "")
    {
        var i = new ProcessStartInfo("mono", "\"" + d + "/s.exe\" " + arg) { UseShellExecute = false };
        // Mono then matches paths without regard to case and accepts backslashes.
        i.EnvironmentVariables["MONO_IOMAP"] = "all";
        return Process.Start(i);
    }

    static string X(string a)
    {
        var p = Process.Start(new ProcessStartInfo("xdotool", a) { UseShellExecute = false, RedirectStandardOutput = true });
        string o = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // Only the first line is returned: a window id when a search matches, or an empty string
        // when none does.
        return o.Split('\n')[0];
    }

    static string Wait(string name, bool gone = false)
    {
        // With gone false this returns as soon as a window is found; with gone true it returns
        // once none is found. Both give up after 100 tries, 300 ms apart, which is about 30 s.
        for (int i = 0; i < 100; i++) { string w = X("search --onlyvisible --name \"" + name + "\""); if (w != "" != gone) { return w; } Thread.Sleep(300); }
        throw new TimeoutException(name);
    }

    static void Click(string w, int x = 5, int y = 5) => X("mousemove --window " + w + " " + x + " " + y + " click 1");

    // Clicks each OK, of the language dialog and of the message boxes, until the program ends.
    static int Answer(Process p)
    {
        // Polls up to 100 times, waiting 300 ms for an exit each time and clicking any window
        // named exactly OK. A program still running at the end is killed before its exit code is
        // read.
        for (int i = 0; i < 100 && !p.WaitForExit(300); i++) { string w = X("search --onlyvisible --name ^OK$"); if (w != "") { Click(w); } }
        if (!p.HasExited) { p.Kill(); }
        p.WaitForExit();
        return p.ExitCode;
    }

    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
    [DllImport("libX11.so.6")] static extern long XInternAtom(IntPtr x, string name, bool only);
    [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr x, long w, bool propagate, long mask, long[] e);
    [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr x);

    // Xvfb runs no window manager, so the close request (WM_DELETE_WINDOW) is sent as one would.
    static void Close(string w, Process p)
    {
        IntPtr x = XOpenDisplay(null);
        long[] e = new long[24];
        // Laid out as a 64-bit XClientMessageEvent: slot 0 is type 33 (ClientMessage), 4 the
        // window, 5 the message type WM_PROTOCOLS, 6 format 32, and 7 the first data word
        // WM_DELETE_WINDOW. 24 longs is the size of an XEvent.
        e[0] = 33; e[4] = long.Parse(w); e[5] = XInternAtom(x, "WM_PROTOCOLS", false); e[6] = 32; e[7] = XInternAtom(x, "WM_DELETE_WINDOW", false);
        // An event mask of 0 delivers the event to the client that created the window.
        XSendEvent(x, e[4], false, 0, e);
        XCloseDisplay(x);
        Assert.True(p.WaitForExit(20000));
    }

    [Fact]
    public void FirstStartAsksLanguageAndWritesSettings()
    {
        Assert.Equal(0, Answer(Start()));
        Assert.Equal(new[] { "English", "te", "su", "False" }, File.ReadAllLines(SettingsFile, Encoding.Unicode).Skip(9));
    }

    [Fact]
    public void ItemTableGetsPropertyPaths()
    {
        string[] items = File.ReadAllLines(Path.Combine(d, "+/items.tsv"), Encoding.Unicode);
        File.WriteAllText(Path.Combine(d, "+/inst.bat"), "");
        Settings("propertyhell.0ph", "English", "te", "ky", "False");
        var p = Start();
        Wait("^propertyhell$");
        // Only the table written at start is checked, so the program is killed once its window
        // appears.
        p.Kill();
        // Each item.tsv line is the items.tsv line with its own first field appended directly, so
        // "k\tv" becomes "k\tvk".
        Assert.Equal(items.Select(l => l + l.Split('\t')[0]), File.ReadAllLines(Path.Combine(d, "+/item.tsv"), Encoding.Unicode));
        // Only item.tsv may remain, so both items.tsv and inst.bat must be gone.
        Assert.Single(Directory.GetFiles(Path.Combine(d, "+")));
    }

    [Fact]
    public void ArgumentFileChoicesWinAndAreKept()
    {
        Settings("propertyhell.0ph", "English", "te", "su", "False");
        Settings("a.0ph", "English", "au", "ky", "True", "kept");
        var p = Start("\"" + d + "/a.0ph\"");
        Close(Wait("^propertyhell$"), p);
        string[] s = File.ReadAllLines(SettingsFile, Encoding.Unicode);
        Assert.Equal("kept", s[1]);
        Assert.Equal(new[] { "English", "te", "ky", "True" }, s.Skip(9));
    }

    [Fact]
    public void MainWindowEditsProperties()
    {
        Settings("propertyhell.0ph", "English", "te", "ky", "False");
        string f = Path.Combine(d, "doc.txt");
        File.WriteAllText(f, "");
        // Set through the shell stub before the program starts, so the grid loads them from
        // doc.txt.props.
        var sys = ShellFile.FromFilePath(f).Properties.System;
        sys.Title.Value = "Hello";
        sys.Keywords.Value = new[] { "k1", "k2" };
        var p = Start();
        string w = Wait("^propertyhell$");
        Click(Wait("^Add files$"));
        Wait("^File name:$");
        X("type " + f);
        X("key Return");
        // Waits for the file dialog to close before focusing the main window.
        Wait("^File name:$", true);
        X("windowfocus " + w);
        // Clicks the first row's cells at x 191 and 291 (y 64), starts editing with F2, moves to
        // the end and appends the text. The asserts expect these cells to be Title and Keywords.
        foreach (var (x, t) in new[] { (191, " world"), (291, ";k3") })
        {
            Click(w, x, 64);
            X("key F2 End");
            X("type \"" + t + "\"");
            X("key Return");
        }
        Close(w, p);
        Assert.Equal("Hello world", sys.Title.Value);
        Assert.Equal(new[] { "k1", "k2", "k3" }, sys.Keywords.Value);
    }

    /// <summary>
    /// Each case deletes a needed file or renames it so its expected name is missing; the program
    /// must exit with 0 and write no settings file.
    /// </summary>
    [Theory]
    [InlineData("lang/English.txt", null)]
    [InlineData("lang/English.txt", "lang/Eng\u2018lish.txt")]
    [InlineData("+/items.tsv", null)]
    public void MissingFilesEndTheProgram(string file, string renamed)
    {
        if (renamed == null) { File.Delete(Path.Combine(d, file)); } else { File.Move(Path.Combine(d, file), Path.Combine(d, renamed)); }
        Settings("a.0ph", "English", "te", "ky", "False");
        Assert.Equal(0, Answer(Start("\"" + d + "/a.0ph\"")));
        Assert.False(File.Exists(SettingsFile));
    }
}
