// Stand-in for the phone and its Xamarin.Forms platform: the console program; each line of standard input is one command.
using System;
using Civic.Phone;

using var phone = new Phone(Console.Out);
phone.Start();
bool piped = Console.IsInputRedirected;
while (true)
{
    if (!piped) Console.Write("> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() == "quit") break;
    if (piped) Console.WriteLine("> " + line);
    phone.Execute(line);
}
