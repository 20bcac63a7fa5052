// Stand-in for CSync: synced entries bound through BepInEx's ConfigFile, the entry container and the config
// registry. The sync between peers itself is CSync's and is not rebuilt here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using CSync.Extensions;
using CSync.Lib;

namespace CSync.Lib
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncedEntryFieldAttribute : Attribute { }

    public struct SyncedConfigDefinition
    {
        public SyncedConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }

    public abstract class SyncedEntryBase
    {
        public abstract ConfigEntryBase BoxedEntry { get; }
    }

    public sealed class SyncedEntry<T> : SyncedEntryBase
    {
        public SyncedEntry(ConfigEntry<T> entry) => Entry = entry;
        public ConfigEntry<T> Entry { get; }
        public override ConfigEntryBase BoxedEntry => Entry;
        /// <summary>
        /// Value here reads and writes the local ConfigEntry directly. In CSync, Value gives the
        /// synced value from the host, and LocalValue is the local entry.
        /// </summary>
        public T Value { get => Entry.Value; set => Entry.Value = value; }
    }

    public interface ISyncedEntryContainer : IDictionary<(string ConfigFileRelativePath, SyncedConfigDefinition Definition), SyncedEntryBase> { }

    public class SyncedEntryContainer : Dictionary<(string ConfigFileRelativePath, SyncedConfigDefinition Definition), SyncedEntryBase>, ISyncedEntryContainer { }

    public class SyncedConfig2<T> where T : SyncedConfig2<T>
    {
        public SyncedConfig2(string guid) => GUID = guid;
        public string GUID { get; }
        public ISyncedEntryContainer EntryContainer { get; } = new SyncedEntryContainer();
    }

    public static class ConfigManager
    {
        static readonly Dictionary<string, object> registered = new Dictionary<string, object>();

        // host side: the config registered under a GUID
        public static object Registered(string guid) => registered.TryGetValue(guid, out object config) ? config : null;

        public static void Register<T>(SyncedConfig2<T> config) where T : SyncedConfig2<T>
        {
            if (registered.ContainsKey(config.GUID)) throw new InvalidOperationException($"A config is already registered under {config.GUID}");
            // Every [SyncedEntryField] field, static ones included, goes into the container.
            foreach (var field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(f => f.GetCustomAttribute<SyncedEntryFieldAttribute>() != null && typeof(SyncedEntryBase).IsAssignableFrom(f.FieldType)))
            {
                var entry = (SyncedEntryBase)field.GetValue(field.IsStatic ? null : config);
                config.EntryContainer.Add(entry.BoxedEntry.ToSyncedEntryIdentifier(), entry);
            }
            registered[config.GUID] = config;
        }
    }
}

namespace CSync.Extensions
{
    public static class SyncedBindingExtensions
    {
        public static SyncedEntry<T> BindSyncedEntry<T>(this ConfigFile configFile, string section, string key, T defaultVal, string description) =>
            new SyncedEntry<T>(configFile.Bind(section, key, defaultVal, description));

        public static SyncedEntry<T> BindSyncedEntry<T>(this ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription desc = null) =>
            new SyncedEntry<T>(configFile.Bind(section, key, defaultValue, desc));
    }

    public static class ConfigEntryExtensions
    {
        public static (string ConfigFileRelativePath, SyncedConfigDefinition Definition) ToSyncedEntryIdentifier(this ConfigEntryBase entry) =>
            (Path.GetRelativePath(Paths.BepInExRootPath, entry.ConfigFile.ConfigFilePath), new SyncedConfigDefinition(entry.Definition.Section, entry.Definition.Key));
    }
}
