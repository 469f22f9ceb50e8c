// Stands in for Jotunn.Entities.ConsoleCommand: a console command a plug-in hands to CommandManager.
namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;

        /// <summary>Runs the command with the words typed after its name.</summary>
        public abstract void Run(string[] args);
    }
}
