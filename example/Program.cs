// Plays the host: `dotnet run --project example [seed] [frame seconds]`, then one command a line, the
// keys held and a number of frames, e.g. "RightArrow 1", "D+W 10" or "- 200". The screen is printed
// after each.
var host = new Host(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? float.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture) : null);
string line;
while ((line = System.Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    host.Run(words[0], words.Length > 1 ? int.Parse(words[1]) : 1);
    System.Console.WriteLine(host.Screen() + "\n");
}
