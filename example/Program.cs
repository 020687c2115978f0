// The example: does the host's part that the loader, the engine and the game do for the plug-in, and no
// more. Each line typed is run as a console command, then a few engine frames run.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

public sealed class Host : IDisposable
{
    public GameObject Loader { get; }
    public Terminal Console { get; }
    public Player Player { get; private set; }
    // The local player as another client sees it: it shows the same ZDO without owning it.
    public Player Copy { get; private set; }

    // As the loader does, one object gets each [BepInPlugin] class of the plug-in's assembly; then the
    // game sets up its console.
    public Host()
    {
        Loader = new GameObject("BepInEx_Manager");
        foreach (var type in typeof(EyeColor.EyeColorPlugin).Assembly.GetTypes().Where(type => type.GetCustomAttribute<BepInPlugin>() != null))
        {
            Loader.AddComponent(type);
        }
        Console = new GameObject("Console").AddComponent<Terminal>();
    }

    public void EnterWorld()
    {
        var zdo = new ZDO();
        Player = Character("Player", zdo, true);
        Player.m_localPlayer = Player;
        Copy = Character("Player (another client's copy)", zdo, false);
    }

    private static Player Character(string name, ZDO zdo, bool owner)
    {
        var gameObject = new GameObject(name);
        var view = gameObject.AddComponent<ZNetView>();
        view.m_zdo = zdo;
        view.m_owner = owner;
        var player = gameObject.AddComponent<Player>();
        player.m_name = "Astrid";
        gameObject.AddComponent<VisEquipment>();
        return player;
    }

    public void Run(string line, int frames = 3)
    {
        Console.TryRunCommand(line);
        Frames(frames);
    }

    public void Frames(int count, float seconds = 1f / 60f)
    {
        for (var i = 0; i < count; i++) EngineLoop.RunFrame(seconds);
    }

    public void Dispose()
    {
        foreach (var gameObject in new[] { Loader, Console.gameObject, Player?.gameObject, Copy?.gameObject }) UnityEngine.Object.Destroy(gameObject);
        Player.m_localPlayer = null;
    }

    public static void Main()
    {
        using var host = new Host();
        host.EnterWorld();
        host.Frames(3);
        for (var line = System.Console.ReadLine(); line != null; line = System.Console.ReadLine())
        {
            host.Run(line);
        }
    }
}
