// Stand-in for the game's console: the commands it knows, the lines it prints, and the host's way to
// type a line into it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

    public delegate void ConsoleEvent(ConsoleEventArgs args);
    public delegate List<string> ConsoleOptionsFetcher();

    private void Awake()
    {
        InitTerminal();
    }

    // Runs when the console is set up.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitTerminal()
    {
    }

    public void AddString(string text)
    {
        Console.WriteLine(text);
    }

    // Runs a typed line: its first word names the command.
    public void TryRunCommand(string text)
    {
        var args = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (commands.TryGetValue(args[0], out var command)) command.Run(new ConsoleEventArgs { Args = args, Context = this });
        else AddString("Unknown command " + args[0]);
    }

    public class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;
    }

    // Made once for each command, which registers it.
    public class ConsoleCommand
    {
        private readonly ConsoleEvent _action;
        private readonly ConsoleOptionsFetcher _options;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool cheat, bool network, bool serverOnly,
            bool secret, bool devBuild, bool remote, ConsoleOptionsFetcher options, bool refreshOptions, bool adminOnly, bool hidden)
        {
            _action = action;
            _options = options;
            commands[command] = this;
        }

        public List<string> GetTabOptions() => _options?.Invoke() ?? new List<string>();

        internal void Run(ConsoleEventArgs args) => _action(args);
    }
}
