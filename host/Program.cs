using System;
using System.Globalization;
using System.IO;
using UnityEngine;

// The engine's part of a start: the intro scene, the title scene's boot objects when it loads,
// frames for the given seconds with one tap partway, then quit (the game saves).
// Arguments: [seconds, default 5] [persistent data folder, default under the temp dir].
float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;
string dataPath = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "game-host-data");
try
{
	EngineHost.Reset();
	EngineHost.SetPersistentDataPath(dataPath);
	TitleBoot boot = TitleBoot.OnLoad();
	new GameObject("IntroController").AddComponent<IntroController>();
	for (int frame = 0; boot.game == null; frame++)
	{
		if (frame == 60)
		{
			throw new InvalidOperationException("The intro did not load " + TitleBoot.SceneName);
		}
		EngineHost.Frame();
	}
	EngineHost.RunSeconds(seconds / 2f);
	Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
	EngineHost.SetTouches(new Touch { position = centre, phase = TouchPhase.Began });
	EngineHost.Frame();
	EngineHost.SetTouches(new Touch { position = centre, phase = TouchPhase.Ended });
	EngineHost.Frame();
	EngineHost.SetTouches();
	EngineHost.RunSeconds(seconds / 2f);
	EngineHost.Quit();
	string save = FilePaths.ApplicationSaveData();
	Console.WriteLine("Save file: " + save + " (" + new FileInfo(save).Length + " bytes)");
	return 0;
}
catch (Exception e)
{
	Console.Error.WriteLine(e);
	return 1;
}
