// The phone's part for Beatbox: starts the app in the Windows Phone stand-in and passes on the
// commands read from standard input, one a line (see README.md). The first argument, if given,
// is the file where the phone keeps the app's state when it tombstones it.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Phone;

string stateFile = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "beatbox-phone-state.xml");
Emulator.Start(() => new BeatBox.App(), stateFile);
string line;
while (Emulator.IsRunning && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    string Arg(int i) => words.Length > i ? words[i] : string.Empty;
    switch (Arg(0))
    {
        case "tap": Emulator.Tap(Arg(1)); break;
        case "type": Emulator.Type(Arg(1), Arg(2)); break;
        case "pick": Emulator.Pick(Arg(1), Arg(2)); break;
        case "slide": Emulator.Slide(Arg(1), double.Parse(Arg(2), CultureInfo.InvariantCulture)); break;
        case "answer": Emulator.Answer(Arg(1) == "ok"); break;
        case "back": Emulator.Back(); break;
        case "rotate": Emulator.Rotate(Arg(1) == "landscape"); break;
        case "wait": Emulator.Wait(double.Parse(Arg(1), CultureInfo.InvariantCulture)); break;
        case "deactivate": Emulator.Deactivate(); break;
        case "activate": Emulator.Activate(); break;
        case "tombstone": Emulator.Tombstone(); break;
        case "show": Console.Write(Emulator.Show()); break;
        case "": break;
        default: Console.WriteLine("unknown command: " + line); break;
    }
}
