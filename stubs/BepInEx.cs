// Stand-in for the BepInEx mod loader's plug-in attribute, base class and log.
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        /// <summary>
        /// Prints straight to the console in this stub, while BepInEx passes log events to its
        /// listeners.
        /// </summary>
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile {}
}
