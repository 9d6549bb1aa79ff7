// Stands in for FMOD Studio and its Unity integration (FMOD for Unity 2.01: FMOD, FMOD.Studio, FMODUnity).
// An audio device that plays nothing: event instances, parameters and bus volumes keep their state.
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace FMOD
{
    public enum RESULT { OK }

    public struct StringWrapper
    {
        readonly string s;
        public StringWrapper(string s) { this.s = s; }
        public static implicit operator string(StringWrapper w) => w.s ?? "";
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT }

    public struct PARAMETER_ID
    {
        internal uint data;
        static readonly Dictionary<string, uint> ids = new Dictionary<string, uint>();
        internal static readonly Dictionary<uint, string> names = new Dictionary<uint, string>();
        internal static PARAMETER_ID Of(string name)
        {
            if (!ids.TryGetValue(name, out uint id)) { id = (uint)ids.Count + 1; ids[name] = id; names[id] = name; }
            return new PARAMETER_ID { data = id };
        }
    }

    public struct PARAMETER_DESCRIPTION
    {
        public StringWrapper name;
        public PARAMETER_ID id;
    }

    public struct EventDescription
    {
        internal string path;
        public bool isValid() => path != null;
        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            // Every name succeeds here; FMOD returns an error for a parameter name the event does
            // not have.
            parameter = new PARAMETER_DESCRIPTION { name = new StringWrapper(name), id = PARAMETER_ID.Of(name) };
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        internal class State { public string path; public bool started, stopped, released; public Dictionary<string, float> values = new Dictionary<string, float>(); }
        internal State s;
        public string path => s?.path;
        public bool started => s != null && s.started;
        public bool stopped => s != null && s.stopped;
        public bool released => s != null && s.released;
        public float GetParameter(string name) => s != null && s.values.TryGetValue(name, out float v) ? v : 0f;

        public RESULT start() { if (s != null) { s.started = true; s.stopped = false; } return RESULT.OK; }
        public RESULT stop(STOP_MODE mode) { if (s != null) s.stopped = true; return RESULT.OK; }
        public RESULT release() { if (s != null) s.released = true; return RESULT.OK; }
        public RESULT setParameterByID(PARAMETER_ID id, float value)
        {
            if (s != null && PARAMETER_ID.names.TryGetValue(id.data, out string name)) s.values[name] = value;
            return RESULT.OK;
        }
        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription { path = s?.path };
            return RESULT.OK;
        }
    }

    public class Bus
    {
        public float volume { get; private set; } = 1f;
        public RESULT setVolume(float v) { volume = v; return RESULT.OK; }
    }

    public class System
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public RESULT setParameterByName(string name, float value) { values[name] = value; return RESULT.OK; }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;
    using Guid = System.Guid;

    public static class RuntimeManager
    {
        public static List<EventInstance> instances = new List<EventInstance>();
        static readonly Dictionary<Guid, string> paths = new Dictionary<Guid, string>();
        static readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();
        public static FMOD.Studio.System StudioSystem { get; } = new FMOD.Studio.System();

        public static Guid PathToGUID(string path)
        {
            // Every path gets a GUID here, an MD5 hash of its text; FMOD for Unity looks the path
            // up in the loaded banks and fails for one that names no event.
            Guid g = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path)));
            paths[g] = path;
            return g;
        }
        public static EventInstance CreateInstance(Guid guid)
        {
            var inst = new EventInstance { s = new EventInstance.State { path = paths.TryGetValue(guid, out string p) ? p : guid.ToString() } };
            instances.Add(inst);
            return inst;
        }
        public static EventInstance CreateInstance(string path) => CreateInstance(PathToGUID(path));
        /// <summary>
        /// Any non-null path gives a valid description here; FMOD for Unity throws for a path that
        /// names no event.
        /// </summary>
        public static EventDescription GetEventDescription(string path) => new EventDescription { path = path };
        public static Bus GetBus(string path)
        {
            if (!buses.TryGetValue(path, out Bus b)) buses[path] = b = new Bus();
            return b;
        }
    }
}
