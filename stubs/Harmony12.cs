// Stand-in for the Harmony12 patch library: hands the patching on to Lib.Harmony (HarmonyLib).
using System;
using System.Linq;
using System.Reflection;

namespace Harmony12
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HarmonyPatch : Attribute
    {
        public Type Type;
        public string Name;
        public HarmonyPatch(Type type, string name) { Type = type; Name = name; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class HarmonyPrefix : Attribute { }

    public class HarmonyInstance
    {
        HarmonyLib.Harmony harmony;

        public static HarmonyInstance Create(string id)
        {
            return new HarmonyInstance { harmony = new HarmonyLib.Harmony(id) };
        }

        public void PatchAll(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                var patch = type.GetCustomAttribute<HarmonyPatch>();
                if (patch == null) continue;
                foreach (var prefix in type.GetMethods().Where(m => m.IsDefined(typeof(HarmonyPrefix))))
                {
                    // Only public prefix methods and a public target found by name are patched
                    // here; Harmony itself also applies postfixes and finds non-public targets.
                    harmony.Patch(patch.Type.GetMethod(patch.Name), new HarmonyLib.HarmonyMethod(prefix));
                }
            }
        }
    }
}
