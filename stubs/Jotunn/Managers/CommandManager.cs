// Stands in for Jotunn's CommandManager: puts plug-in commands into the game's console table.
using System;
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class CommandManager
    {
        private static CommandManager instance;
        public static CommandManager Instance => instance ??= new CommandManager();

        private readonly Dictionary<string, ConsoleCommand> custom = new Dictionary<string, ConsoleCommand>();

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            if (custom.ContainsKey(cmd.Name))
            {
                Logger.LogWarning($"Console command '{cmd.Name}' is already registered");
                return;
            }
            custom[cmd.Name] = cmd;
            // The game's ctor adds the command to the static Terminal.commands table.
            new Terminal.ConsoleCommand(cmd.Name, cmd.Help,
                args => cmd.Run(args.Args.Length > 1 ? args.Args[1..] : Array.Empty<string>()), cmd.IsCheat);
        }
    }
}
