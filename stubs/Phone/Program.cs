// Stand-in for the phone's screen, buttons and sensor: hands each typed line to the phone.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Devices;

Phone.Launch(Assembly.Load("恭喜发财"));
for (var line = Console.ReadLine(); line != null && Phone.Running; line = Console.ReadLine())
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var n = words.Skip(1).Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).Where(d => !double.IsNaN(d)).ToArray();
    var text = string.Join(" ", words.Skip(1));
    switch (words.FirstOrDefault())
    {
        case "tap" when words.Length == 3 && n.Length == 2: Phone.Tap(n[0], n[1]); break;
        case "press" when words.Length > 1: Console.Write(Phone.Press(text) ? "" : "no button " + text + "\n"); break;
        case "accel" when words.Length == 4 && n.Length == 3: Phone.Accel(n[0], n[1], n[2]); break;
        case "back" when words.Length == 1: Phone.Back(); break;
        case "wait" when words.Length == 2 && n.Length == 1: Phone.Wait(n[0]); break;
        case "screen" when words.Length == 1: Console.Write(Phone.Screen()); break;
        default: Console.WriteLine("can't read \"" + line + "\": tap X Y, press TEXT, accel X Y Z, back, wait S or screen"); break;
    }
}
if (Phone.Running)
    Phone.Close();
