// Stand-in for the phone's screen, buttons and sensor: reads one input line at a time and hands it to the phone.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Devices;

Phone.Launch(Assembly.Load("恭喜发财"));
for (var line = Console.ReadLine(); line != null && Phone.Running; line = Console.ReadLine())
{
    var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    var numbers = words.Length < 2 ? new double[0] : words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : double.NaN).ToArray();
    var count = numbers.Any(double.IsNaN) ? -1 : numbers.Length;
    switch (words.FirstOrDefault())
    {
        case "tap" when count == 2:
            Phone.Tap(numbers[0], numbers[1]);
            break;
        case "press" when words.Length == 2:
            if (!Phone.Press(words[1].Trim()))
                Console.WriteLine("no button " + words[1].Trim());
            break;
        case "accel" when count == 3:
            Phone.Accel(numbers[0], numbers[1], numbers[2]);
            break;
        case "back" when words.Length == 1:
            Phone.Back();
            break;
        case "wait" when count == 1:
            Phone.Wait(numbers[0]);
            break;
        case "screen" when words.Length == 1:
            Console.Write(Phone.Screen());
            break;
        default:
            Console.WriteLine("can't read \"" + line + "\": tap X Y, press TEXT, accel X Y Z, back, wait S or screen");
            break;
    }
}
if (Phone.Running)
    Phone.Close();
