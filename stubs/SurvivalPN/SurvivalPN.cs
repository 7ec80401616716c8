// Stand-in for the game SurvivalPN: it only says that it started.
using System;

public class SurvivalPN
{
    public static void Main()
    {
        Console.WriteLine("SurvivalPN запущена.");
    }
}
