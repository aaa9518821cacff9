// Stand-in for the plugin loader (BepInEx): its plugin attributes, the plugin base class and the
// settings it binds. Nothing is read from or written to a settings file here.
using System;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    public class BepInDependency : Attribute
    {
        public BepInDependency(string guid) { }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            new ConfigEntry<T> { Value = defaultValue };
    }

    public class ConfigEntry<T>
    {
        public T Value;
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode _key;

        public KeyboardShortcut(KeyCode key)
        {
            _key = key;
        }

        public bool IsDown() => Input.GetKeyDown(_key);
        public override string ToString() => _key.ToString();
    }
}
