// A stand-in for the map server (the real one is not part of this code): starts the in-memory app.
// Start it with: dotnet run --project stubs/MapServer -- --urls http://127.0.0.1:5001
MapServer.ServerApp.Create(args).Run();
