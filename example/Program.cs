// The start: builds the scene, then reads commands from standard input, one a line, and prints the
// screen after each.
using System;
using System.Globalization;
using UnityEngine;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Game game = new Game();
Console.Write(game.Screenshot());
for (string line; !Application.quitting && (line = Console.ReadLine()) != null;) {
	string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (w.Length == 0 || w[0].StartsWith("#")) {
		continue;
	}
	Console.WriteLine("> " + line.Trim());
	switch (w[0]) {
		case "wait": game.Run(float.Parse(w[1])); break;
		case "touch": Input.FingerDown(int.Parse(w[1]), float.Parse(w[2]), float.Parse(w[3])); Scene.Frame(); break;
		case "up": Input.FingerUp(int.Parse(w[1])); Scene.Frame(); break;
		case "press": if (!game.Press(w[1])) Console.WriteLine(w[1] + " is not on screen"); break;
		case "key": Input.Key(Enum.Parse<KeyCode>(w[1])); Scene.Frame(); break;
		default: Console.WriteLine("unknown command"); continue;
	}
	Console.Write(game.Screenshot());
}
