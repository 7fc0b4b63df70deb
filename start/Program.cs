// The start: `start [TestTouch] [DATA_FOLDER]` builds the scene, then runs the player with the console on standard input.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Console.InputEncoding = Encoding.UTF8;
        Console.OutputEncoding = Encoding.UTF8;
        bool touchTest = args.Contains("TestTouch");
        Application.persistentDataPath = Path.GetFullPath(args.FirstOrDefault(a => a != "TestTouch") ?? "data");
        Scene.Open(touchTest);
        Player.Run(Console.In);
    }
}
