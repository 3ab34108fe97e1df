// The start: builds the scene and runs the engine loop on the commands typed on standard input.
Scene.Build();
UnityEngine.Engine.Run(System.Console.In);
