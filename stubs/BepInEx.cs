// Stand-in for the BepInEx loader (with BepInEx.Configuration): the plug-in attributes, its base class, the config file and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx {
    public class BepInPlugin : Attribute {
        public readonly string GUID;
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute {
        public BepInDependency(string DependencyGUID) { }
    }

    public class BaseUnityPlugin : MonoBehaviour {
        ConfigFile config;
        // файл BepInEx/config/<GUID>.cfg в рабочей папке
        protected ConfigFile Config => config ??= new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        protected ManualLogSource Logger => new ManualLogSource();
    }

    public class ManualLogSource {
        public void LogInfo(object data) => Console.WriteLine(data);
    }
}

namespace BepInEx.Configuration {
    public class ConfigEntry<T> {
        public T Value;
    }

    public class ConfigFile {
        readonly string path;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        string lastSection;

        public ConfigFile(string path) {
            this.path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0]) {
                var equals = line.IndexOf('=');
                if (line.StartsWith("[")) {
                    lastSection = line.Trim('[', ']', ' ');
                } else if (!line.StartsWith("#") && equals > 0) {
                    values[lastSection + "." + line.Remove(equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        // ключа нет в файле: он дописывается со значением по умолчанию и описанием
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            // Each call returns a new entry, and a new key bound twice is appended twice because
            // values is not updated. BepInEx instead keeps one entry per definition and rewrites
            // the whole file.
            if (values.TryGetValue(section + "." + key, out var text)) {
                return new ConfigEntry<T> { Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) };
            }
            var header = section == lastSection ? "" : $"[{section}]\n";
            File.AppendAllText(path, header + $"\n## {description}\n{key} = {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}\n");
            lastSection = section;
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }
}
