/*
 * Creates one FPPStatus, calls SetUp and then Refresh, and prints each result with the printer,
 * pen and ink fields of its status.
 */
using System;
using fppstatus;

class Program
{
    static void Print(string what, bool read, Status s)
    {
        Console.WriteLine(what + ":");
        if (!read)
        {
            Console.WriteLine("  no printer answered");
            return;
        }
        Console.WriteLine($"  printer {s.status}, {s.io_status}, lid {(s.lid_open ? "open" : "closed")}");
        Console.WriteLine($"  pen0 {s.pen0.status} ink {s.pen0.ink_level}, pen1 {s.pen1.status} ink {s.pen1.ink_level}");
        Console.WriteLine($"  ink % black {s.BlackPercent} cyan {s.CyanPercent} magenta {s.MagentaPercent} yellow {s.YellowPercent}, black drops {s.BlackDropCount}");
    }

    static void Main()
    {
        var printer = new FPPStatus();
        // C# evaluates arguments left to right, so printer.status is read only after SetUp has
        // returned.
        Print("SetUp", printer.SetUp(), printer.status);
        Print("Refresh", printer.Refresh(), printer.status);
    }
}
