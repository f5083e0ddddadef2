// Stand-in for the game's servers (city API, wallet, updates, buildings, multiplayer): not the real server.
GameServerApp.Create(args).Run();
