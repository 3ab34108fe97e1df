// The start: builds the scene (with the PSD layout viewer when a layout is named) and runs the engine loop on the commands typed on standard input.
Scene.Build(args.Length > 0 ? args[0] : null);
UnityEngine.Engine.Run(System.Console.In);
