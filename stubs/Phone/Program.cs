// Stand-in for the Android phone (stubs/Phone): starts PetRescueAPP and takes one command a line on
// standard input: type NAME TEXT, tap TEXT, pick NAME INDEX, scroll, back. It prints the screen after
// each one; the end of input, or the app quitting, ends the run.
using PhoneStandIn;

string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "petrescue-phone");
var phone = new Phone(folder, Console.Out);
phone.Launch();
Console.Write(phone.Screen());
string line;
while (!phone.QuitRequested && (line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line))
        continue;
    Console.WriteLine("> " + line);
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words[0])
        {
            case "type" when words.Length > 1: phone.Type(words[1], words.Length > 2 ? words[2] : ""); break;
            case "tap" when words.Length > 1: phone.Tap(line.Trim()[4..].Trim()); break;
            case "pick" when words.Length == 3: phone.Pick(words[1], int.Parse(words[2])); break;
            case "scroll": phone.Scroll(); break;
            case "back": phone.Back(); break;
            default: Console.WriteLine("Commands: type NAME TEXT | tap TEXT | pick NAME INDEX | scroll | back"); continue;
        }
    }
    catch (Exception error) when (error is ArgumentException or FormatException)
    {
        Console.WriteLine("! " + error.Message);
        continue;
    }
    if (!phone.QuitRequested)
        Console.Write(phone.Screen());
}
