// Starts the game as its users do: the scene is built and started, then each typed line is a click or a key.
using System;

var scene = new GameScene();
scene.Start();
Console.WriteLine(scene.Status());
string line;
while (!scene.Quit && (line = Console.ReadLine()) != null) {
	Console.WriteLine(scene.Command(line));
}
