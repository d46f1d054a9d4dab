// Stand-in for MelonLoader: the mod base class, logger, preferences, coroutines and MelonInfo attribute that the mod
// uses, and MelonLoaderHost, which plays the loader's part: load a mod, patch it, pass on scene loads and run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version) => (SystemType, Name, Version) = (type, name, version);

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; internal set; }

        public virtual void OnInitializeMelon()
        {
        }

        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
        }

        public virtual void OnUpdate()
        {
        }
    }

    public static class MelonLogger
    {
        /// <summary>Writes a mod's log lines to the console, each tagged with the mod's name.</summary>
        public class Instance
        {
            private readonly string _name;

            public Instance(string name) => _name = name;

            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");

            public void Warning(string text) => Console.WriteLine($"[{_name}] [Warning] {text}");

            public void Error(string text) => Console.WriteLine($"[{_name}] [Error] {text}");
        }
    }

    public static class MelonPreferences
    {
        private static readonly Dictionary<string, MelonPreferences_Category> s_categories = new();

        public static MelonPreferences_Category CreateCategory(string identifier, string display_name)
        {
            if (!s_categories.TryGetValue(identifier, out var category))
            {
                s_categories[identifier] = category = new MelonPreferences_Category();
            }
            return category;
        }

        public static MelonPreferences_Category GetCategory(string identifier) => s_categories.GetValueOrDefault(identifier);
    }

    public class MelonPreferences_Category
    {
        public List<MelonPreferences_Entry> Entries { get; } = new();

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null,
            string description = null)
        {
            var entry = new MelonPreferences_Entry<T> { Identifier = identifier, Value = default_value };
            Entries.Add(entry);
            return entry;
        }

        public MelonPreferences_Entry GetEntry(string identifier) => Entries.FirstOrDefault(entry => entry.Identifier == identifier);
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }

        public abstract object BoxedValue { get; set; }
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }

        /// <summary>Takes a value of the entry's type, or text that converts to it.</summary>
        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class MelonCoroutines
    {
        internal static readonly List<IEnumerator> Running = new();

        /// <summary>Runs the routine up to its first yield now; the frame loop steps it from then on.</summary>
        public static object Start(IEnumerator routine)
        {
            if (MelonLoaderHost.Step(routine)) Running.Add(routine);
            return routine;
        }

        public static void Stop(object coroutineToken) => Running.Remove(coroutineToken as IEnumerator);
    }

    /// <summary>The loader's part: loads mods, passes scene loads on to them and runs the frame loop.</summary>
    public static class MelonLoaderHost
    {
        private static readonly List<MelonMod> s_mods = new();

        static MelonLoaderHost()
        {
            SceneManager.sceneLoaded += (buildIndex, sceneName) => s_mods.ForEach(mod => mod.OnSceneWasLoaded(buildIndex, sceneName));
        }

        /// <summary>Creates the mod that the assembly's MelonInfo names, applies its Harmony patches and initializes it.</summary>
        public static MelonMod LoadMod(string assemblyPath)
        {
            var assembly = Assembly.LoadFrom(assemblyPath);
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>()
                ?? throw new BadImageFormatException($"no MelonInfo attribute in {assemblyPath}");
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            new HarmonyLib.Harmony(info.Name).PatchAll(assembly);
            s_mods.Add(mod);
            mod.OnInitializeMelon();
            return mod;
        }

        /// <summary>One frame: time moves on, coroutines step, then each mod's OnUpdate runs.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var routine in MelonCoroutines.Running.ToArray())
            {
                if (!Step(routine)) MelonCoroutines.Running.Remove(routine);
            }
            s_mods.ForEach(mod => mod.OnUpdate());
            Input.EndFrame();
        }

        internal static bool Step(IEnumerator routine) =>
            routine.Current is WaitForSeconds wait && Time.time < wait.Until || routine.MoveNext();
    }
}
