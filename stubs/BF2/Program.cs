// Stand-in for the game's BF2.exe, which can't be had here. It only reports how the launcher
// started it: the folder it runs in and its arguments, on one line. It contacts no address.
using System;

internal static class Program
{
    private static void Main(string[] args)
    {
        Console.WriteLine(Environment.CurrentDirectory + " " + string.Join(" ", args));
    }
}
