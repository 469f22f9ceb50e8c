// Stand-in for BepInEx.Paths: where the plug-in .cfg files live.
using System;
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        // The host points this at a folder of its own before it creates a plug-in.
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "config");
    }
}
