// Stand-in for Unity Mod Manager: the mod entry that it hands to a mod, and its settings store.
using System;
using System.IO;
using System.Xml.Serialization;

namespace UnityModManagerNet
{
    public class UnityModManager
    {
        public class ModInfo
        {
            public string Id;
        }

        public class ModEntry
        {
            public class ModLogger
            {
                public void Log(string str) { Console.WriteLine(str); }
            }

            public ModInfo Info;
            public string Path;
            public ModLogger Logger = new ModLogger();
            public Action<ModEntry> OnGUI;
            public Func<ModEntry, bool, bool> OnToggle;
            public Action<ModEntry> OnSaveGUI;
        }

        public class ModSettings
        {
            /// <summary>
            /// Empty here; in Unity Mod Manager this method writes the settings to Settings.xml.
            /// </summary>
            public virtual void Save(ModEntry modEntry) { }

            static string GetPath(ModEntry modEntry) { return System.IO.Path.Combine(modEntry.Path, "Settings.xml"); }

            public static void Save<T>(T data, ModEntry modEntry) where T : ModSettings, new()
            {
                using (var writer = new StreamWriter(GetPath(modEntry)))
                    new XmlSerializer(typeof(T)).Serialize(writer, data);
            }

            public static T Load<T>(ModEntry modEntry) where T : ModSettings, new()
            {
                var path = GetPath(modEntry);
                // Bad XML throws here; Unity Mod Manager logs it and returns new settings.
                if (!File.Exists(path)) return new T();
                using (var reader = File.OpenRead(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
