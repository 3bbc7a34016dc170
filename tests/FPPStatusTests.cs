/*
 * Points FPP_PORTS at a fresh temporary folder, writes status text there as a USB001 file, and
 * checks SetUp and Refresh against a complete, a missing and a truncated status.
 */
using System;
using System.IO;
using fppstatus;
using Xunit;

/// <summary>
/// One class, since every test points FPP_PORTS at its own folder.
/// </summary>
public class FPPStatusTests
{
    /// <summary>
    /// The asserts read it by position: the fourth percent value, 70, is yellow, the fourth
    /// droplevel, 4, is ColorDropLevel1, and the last dropcount, 77, is PhotoBlackDropCount.
    /// </summary>
    const string Printer = "printer 1 1 0 2 4\npen0 1 1 1 0 0 2 0 0 40\npen1 1 1 0 1 0 0 1 1 55\n" +
        "percent 40 50 60 70 0 0 0\ndroplevel 1 2 3 4 5 6\ndropcount 10 20 30 40 50 60 77\n";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder.
    /// </summary>
    readonly string ports = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public FPPStatusTests() { Environment.SetEnvironmentVariable("FPP_PORTS", ports); }

    void Plug(string text) { File.WriteAllText(Path.Combine(ports, "USB001"), text); }

    [Fact]
    public void SetUpReadsThePrinterOnUSB()
    {
        Plug(Printer);
        var printer = new FPPStatus();
        Assert.True(printer.SetUp());
        Status s = printer.status;
        Assert.True(s.lid_open);
        Assert.Equal(PrinterStatusEnum.PRINTER_STATUS_PRINTING_JOB, s.status);
        Assert.Equal(PenStatusEnum.PEN_INCORRECT, s.pen0.status);
        Assert.True(s.pen1.confused);
        Assert.Equal(55, s.pen1.ink_level);
        Assert.Equal(70, s.YellowPercent);
        Assert.Equal(4, s.ColorDropLevel1);
        Assert.Equal(77, s.PhotoBlackDropCount);
    }

    [Fact]
    public void SetUpWithoutAStatusIsFalse()
    {
        var printer = new FPPStatus();
        Assert.False(printer.SetUp());
        // Cuts the text just before the dropcount line, so a status lacking that line must not
        // count as valid.
        Plug(Printer.Substring(0, Printer.IndexOf("dropcount")));
        Assert.False(printer.SetUp());
        Assert.False(printer.status.status_valid);
    }

    [Fact]
    public void RefreshReadsTheNewValues()
    {
        Plug(Printer);
        var printer = new FPPStatus();
        printer.SetUp();
        // " 77" occurs only in the dropcount line, so only that count changes and Refresh must
        // report 88.
        Plug(Printer.Replace(" 77", " 88"));
        Assert.True(printer.Refresh());
        Assert.Equal(88, printer.status.PhotoBlackDropCount);
    }
}
