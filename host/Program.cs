// The host example: does Unity's part for the headless stand-in. Loads the prefab Main from the
// game's Resources, runs the frame loop for the frames (or seconds, with an "s" suffix) given, or
// until Application.Quit, and prints the Debug.Log output.
using System.IO;
using UnityEngine;

string root = Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets", "Resources");
EngineLoop.ResourcesRoot = Directory.Exists(root) ? root : Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../../src/Assets/Resources"));
Object.Instantiate(Resources.Load<GameObject>("Main"));
string length = args.Length > 0 ? args[0] : "600";
if (length.EndsWith("s"))
    EngineLoop.RunSeconds(float.Parse(length.TrimEnd('s'), System.Globalization.CultureInfo.InvariantCulture));
else
    EngineLoop.Run(int.Parse(length));
Debug.Log(EngineLoop.QuitRequested ? "Quit" : "Frames done");
