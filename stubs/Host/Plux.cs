// Stand-in for the host runtime (namespace Plux), which no registry serves. Written for this
// project from what its plug-ins call; it is not the real runtime. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Plux
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute(string name = null) { Name = name; }
        public string Name { get; }
        public bool Singleton { get; set; }
        public string OnCreated { get; set; }
        public string OnReleased { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PlugAttribute : Attribute
    {
        public PlugAttribute(string slot) { Slot = slot; }
        public string Slot { get; }
        public string OnPlugged { get; set; }
    }

    /// <summary>A slot that the extension owns.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SlotAttribute : Attribute
    {
        public SlotAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ParamValueAttribute : Attribute
    {
        public ParamValueAttribute(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MonitorAttribute : Attribute
    {
        public string OnExtensionCreated { get; set; }
        public string OnExtensionReleased { get; set; }
    }

    public enum MessageType { Error }
    public enum VerbosityLevel { Minimum }

    public interface IStartup
    {
        void Run();
    }

    public class PluginInfo
    {
        public string Name { get; set; }
        public Version Version { get; set; }
    }

    public class ExtensionTypeInfo
    {
        internal ExtensionTypeInfo(Type type, ExtensionAttribute attribute)
        {
            Type = type;
            Attribute = attribute;
            Name = attribute.Name ?? type.Name;
            AssemblyName assembly = type.Assembly.GetName();
            PluginInfo = new PluginInfo { Name = assembly.Name, Version = assembly.Version };
            PlugTypeInfos = type.GetCustomAttributes<PlugAttribute>().Select(p => new PlugTypeInfo(this, p)).ToList();
            foreach (ParamValueAttribute param in type.GetCustomAttributes<ParamValueAttribute>())
                ParamValues[param.Name] = param.Value;
        }

        public Type Type { get; }
        public string Name { get; }
        public PluginInfo PluginInfo { get; }
        public Dictionary<string, object> ParamValues { get; } = new Dictionary<string, object>();
        internal ExtensionAttribute Attribute { get; }
        internal List<PlugTypeInfo> PlugTypeInfos { get; }
    }

    public class PlugTypeInfo
    {
        internal PlugTypeInfo(ExtensionTypeInfo extensionType, PlugAttribute plug)
        {
            ExtensionTypeInfo = extensionType;
            Plug = plug;
        }

        public ExtensionTypeInfo ExtensionTypeInfo { get; }
        internal PlugAttribute Plug { get; }

        public ExtensionInfo CreateExtension(SlotInfo slot)
        {
            return Runtime.Create(ExtensionTypeInfo);
        }
    }

    public class ExtensionInfo
    {
        internal int Count = 1;

        internal ExtensionInfo(ExtensionTypeInfo extensionType, object obj)
        {
            ExtensionTypeInfo = extensionType;
            Object = obj;
            SlotInfos = extensionType.Type.GetCustomAttributes<SlotAttribute>().Select(s => new SlotInfo(s.Name, this)).ToList();
        }

        public string Name { get { return ExtensionTypeInfo.Name; } }
        public object Object { get; }
        public ExtensionTypeInfo ExtensionTypeInfo { get; }
        public List<SlotInfo> SlotInfos { get; }

        public SlotInfo FindProvidedSlotTransitive(string name)
        {
            SlotInfo found = SlotInfos.Find(s => s.Name == name);
            foreach (SlotInfo slot in SlotInfos)
                foreach (PlugInfo plug in slot.PluggedPlugInfos)
                    found = found ?? plug.ExtensionInfo.FindProvidedSlotTransitive(name);
            return found;
        }

        public void Plug(SlotInfo slot)
        {
            var plug = new PlugInfo(ExtensionTypeInfo.PlugTypeInfos.Find(p => p.Plug.Slot == slot.Name), this);
            slot.PluggedPlugInfos.Add(plug);
            var args = new PlugEventArgs(slot, plug);
            Runtime.Call(this, plug.PlugTypeInfo.Plug.OnPlugged, args);
            slot.OnPlug(args, true);
        }

        public void Release()
        {
            Count--;
            Runtime.Tell(this, m => m.OnExtensionReleased);
            if (Count > 0)
                return;
            Runtime.Extensions.Remove(this);
            Runtime.Call(this, ExtensionTypeInfo.Attribute.OnReleased, new ExtensionEventArgs(this));
            foreach (SlotInfo slot in Runtime.Slots)
                foreach (PlugInfo plug in slot.PluggedPlugInfos.FindAll(p => p.ExtensionInfo == this))
                    plug.Unplug(slot);
        }

        public void LogEvent(LogEventArgs args)
        {
            Console.Error.WriteLine("{0}: {1}", args.MessageType, args.Message);
        }
    }

    public class SlotInfo
    {
        internal SlotInfo(string name, ExtensionInfo owner)
        {
            Name = name;
            ExtensionInfo = owner;
        }

        public string Name { get; }
        public ExtensionInfo ExtensionInfo { get; }
        public bool IsOpen { get { return Runtime.Extensions.Contains(ExtensionInfo); } }
        public List<PlugTypeInfo> RegisteredPlugTypeInfos { get { return Runtime.Registered.FindAll(p => p.Plug.Slot == Name); } }
        public List<PlugInfo> PluggedPlugInfos { get; } = new List<PlugInfo>();
        public event EventHandler<RegisterEventArgs> Registered, Deregistered;
        /// <summary>Tell the slot's owner.</summary>
        public event EventHandler<PlugEventArgs> Plugged, Unplugged;

        public void Plug(PlugTypeInfo plugType)
        {
            plugType.CreateExtension(this).Plug(this);
        }

        internal void OnRegister(PlugTypeInfo plugType, bool registered)
        {
            (registered ? Registered : Deregistered)?.Invoke(this, new RegisterEventArgs(this, plugType));
        }

        internal void OnPlug(PlugEventArgs args, bool plugged)
        {
            (plugged ? Plugged : Unplugged)?.Invoke(this, args);
        }
    }

    public class PlugInfo
    {
        internal PlugInfo(PlugTypeInfo plugType, ExtensionInfo extension)
        {
            PlugTypeInfo = plugType;
            ExtensionInfo = extension;
        }

        public PlugTypeInfo PlugTypeInfo { get; }
        public ExtensionInfo ExtensionInfo { get; }

        public void Unplug(SlotInfo slot)
        {
            slot.PluggedPlugInfos.Remove(this);
            slot.OnPlug(new PlugEventArgs(slot, this), false);
            if (ExtensionInfo.Count > 0 && !Runtime.Slots.Any(s => s.PluggedPlugInfos.Any(p => p.ExtensionInfo == ExtensionInfo)))
                ExtensionInfo.Release();
        }
    }

    public class RegisterEventArgs : EventArgs
    {
        public RegisterEventArgs(SlotInfo slot, PlugTypeInfo plugType)
        {
            SlotInfo = slot;
            PlugTypeInfo = plugType;
        }

        public SlotInfo SlotInfo { get; }
        public PlugTypeInfo PlugTypeInfo { get; }
    }

    public class PlugEventArgs : EventArgs
    {
        public PlugEventArgs(SlotInfo slot, PlugInfo plug)
        {
            SlotInfo = slot;
            PlugInfo = plug;
        }

        public SlotInfo SlotInfo { get; }
        public PlugInfo PlugInfo { get; }
    }

    public class ExtensionEventArgs : EventArgs
    {
        public ExtensionEventArgs(ExtensionInfo extension) { ExtensionInfo = extension; }
        public ExtensionInfo ExtensionInfo { get; }
    }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(MessageType type, VerbosityLevel level, string format, params object[] args)
        {
            MessageType = type;
            Message = string.Format(format, args);
        }

        public MessageType MessageType { get; }
        public string Message { get; }
    }

    /// <summary>
    /// The runtime: an extension of its own, owner of the slot "Startup".
    /// </summary>
    [Extension("Runtime")]
    [Slot("Startup")]
    public class Runtime
    {
        internal static readonly List<PlugTypeInfo> Registered = new List<PlugTypeInfo>();
        internal static readonly List<ExtensionInfo> Extensions = new List<ExtensionInfo>();
        static readonly Dictionary<Type, ExtensionTypeInfo> types = new Dictionary<Type, ExtensionTypeInfo>();
        static readonly Dictionary<string, Assembly> loaded = new Dictionary<string, Assembly>();

        internal static List<SlotInfo> Slots { get { return Extensions.SelectMany(e => e.SlotInfos).ToList(); } }

        [STAThread]
        static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
                loaded[file] = Assembly.LoadFrom(file);
            Start(loaded.Values.ToArray());

            // Hot plugging: assemblies copied into the folder or deleted from it, on the UI thread.
            SynchronizationContext ui = SynchronizationContext.Current;
            var watcher = new FileSystemWatcher(folder, "*.dll");
            FileSystemEventHandler load = (s, e) => ui.Post(_ =>
            {
                if (loaded.ContainsKey(e.FullPath))
                    return;
                try
                {
                    loaded[e.FullPath] = Assembly.LoadFrom(e.FullPath);
                    Register(loaded[e.FullPath].GetTypes());
                }
                catch (BadImageFormatException) // still being written: a later event loads it
                {
                    loaded.Remove(e.FullPath);
                }
            }, null);
            watcher.Created += load;
            watcher.Changed += load;
            watcher.Deleted += (s, e) => ui.Post(_ =>
            {
                Assembly assembly;
                if (loaded.TryGetValue(e.FullPath, out assembly) && loaded.Remove(e.FullPath))
                    Deregister(assembly.GetTypes());
            }, null);
            watcher.EnableRaisingEvents = true;
            Application.Run();
        }

        /// <summary>
        /// Registers this assembly and the plug-ins, creates the Runtime, then creates, plugs and
        /// runs everything registered in "Startup".
        /// </summary>
        public static void Start(params Assembly[] plugins)
        {
            Registered.Clear();
            Extensions.Clear();
            types.Clear();
            Register(typeof(Runtime).Assembly.GetTypes());
            foreach (Assembly plugin in plugins)
                Register(plugin.GetTypes());
            SlotInfo startup = Create(types[typeof(Runtime)]).SlotInfos[0];
            foreach (PlugTypeInfo plugType in startup.RegisteredPlugTypeInfos)
                startup.Plug(plugType);
            foreach (PlugInfo plug in startup.PluggedPlugInfos.ToList())
                ((IStartup)plug.ExtensionInfo.Object).Run();
        }

        public static void Register(params Type[] list)
        {
            foreach (Type type in list)
            {
                ExtensionAttribute attribute = type.GetCustomAttribute<ExtensionAttribute>();
                if (attribute == null)
                    continue;
                ExtensionTypeInfo extensionType = types[type] = new ExtensionTypeInfo(type, attribute);
                foreach (PlugTypeInfo plugType in extensionType.PlugTypeInfos)
                {
                    Registered.Add(plugType);
                    foreach (SlotInfo slot in Slots.FindAll(s => s.Name == plugType.Plug.Slot))
                        slot.OnRegister(plugType, true);
                }
            }
        }

        /// <summary>Deregisters the types' plug types and releases their extensions.</summary>
        public static void Deregister(params Type[] list)
        {
            foreach (Type type in list)
            {
                ExtensionTypeInfo extensionType;
                if (!types.TryGetValue(type, out extensionType) || !types.Remove(type))
                    continue;
                foreach (PlugTypeInfo plugType in extensionType.PlugTypeInfos)
                {
                    Registered.Remove(plugType);
                    foreach (SlotInfo slot in Slots.FindAll(s => s.Name == plugType.Plug.Slot))
                        slot.OnRegister(plugType, false);
                }
                foreach (ExtensionInfo extension in Extensions.FindAll(e => e.ExtensionTypeInfo == extensionType))
                    while (extension.Count > 0)
                        extension.Release();
            }
        }

        internal static ExtensionInfo Create(ExtensionTypeInfo extensionType)
        {
            ExtensionInfo extension = extensionType.Attribute.Singleton ?
                Extensions.Find(e => e.ExtensionTypeInfo == extensionType) : null;
            if (extension != null)
                extension.Count++;
            else
            {
                extension = new ExtensionInfo(extensionType, Activator.CreateInstance(extensionType.Type));
                Extensions.Add(extension);
                Call(extension, extensionType.Attribute.OnCreated, new ExtensionEventArgs(extension));
                // A new monitor first hears of every extension that exists already.
                MonitorAttribute monitor = extensionType.Type.GetCustomAttribute<MonitorAttribute>();
                foreach (ExtensionInfo existing in Extensions.FindAll(e => monitor != null && e != extension))
                    Call(extension, monitor.OnExtensionCreated, new ExtensionEventArgs(existing));
            }
            Tell(extension, m => m.OnExtensionCreated);
            return extension;
        }

        internal static void Tell(ExtensionInfo extension, Func<MonitorAttribute, string> method)
        {
            foreach (ExtensionInfo monitor in Extensions.ToList())
            {
                MonitorAttribute attribute = monitor.ExtensionTypeInfo.Type.GetCustomAttribute<MonitorAttribute>();
                if (attribute != null)
                    Call(monitor, method(attribute), new ExtensionEventArgs(extension));
            }
        }

        /// <summary>Calls the extension's method of that name with (sender, args).</summary>
        internal static void Call(ExtensionInfo extension, string method, EventArgs args)
        {
            if (method != null)
                extension.Object.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(extension.Object, new object[] { extension, args });
        }

        public static ExtensionInfo GetExtensionInfo(object obj)
        {
            return Extensions.Find(e => e.Object == obj);
        }

        /// <summary>Releases every extension, then ends the message loop.</summary>
        public static void Shutdown()
        {
            while (Extensions.Count > 0)
                Extensions[Extensions.Count - 1].Release();
            Application.ExitThread();
        }
    }
}
