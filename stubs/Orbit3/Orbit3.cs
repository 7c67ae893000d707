// Stand-in for the Orbit3 library (namespace Solartron.Orbit3), which talks to an Orbit probe
// network through its server and hardware; neither is here. Only the members that 008 calls.
// The networks and their modules come from the settings file named by the environment variable
// ORBIT_SETTINGS, read again whenever a reading is taken, so edits to it show at once:
//   network <description> [| dynamic] [| dynamic2]
//   module <id> | probe|wcm | <reading in counts> | <reading in units> [| burst] [| waiting]
//   device <index> | eNotConnecting|eConnecting                      (of the last WCM module)
//   channel <index> | <identity> | <stroke> | <reading> | ok|missing | <tag number>
// "waiting" marks a module that is not on the network until FindHotswapped or NotifyAddModule
// adds it. Lines starting with '#' are comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Solartron.Orbit3
{
    public enum eNetSpeed { eNormal, eDynamic, eDynamicW512Bytes }
    public enum eDynamicRate { eDynamicRate100, e200Hz }
    public enum eDynamicMode { eContinuous }
    public enum eModuleType { eWCM = 1 }
    public enum eWCM_DeviceStatus { eNotConnecting, eConnecting }
    public enum eReadingError { eSensorNotExist = 1 }
    public enum eRead3_ControlCode { eAcknowledgeTag, ePerformDataAquisition }
    public enum eRead3_UOM { ePresentationUOM }

    /// <summary>The settings file, parsed into lines of fields per network.</summary>
    internal static class OrbitSettings
    {
        public const int NoError = 0;
        public const int NotPrepared = 1;
        public const int NotBurstCapable = 2;

        public static string[][][] Networks()
        {
            string path = Environment.GetEnvironmentVariable("ORBIT_SETTINGS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new InvalidOperationException("Orbit server not found: ORBIT_SETTINGS names no settings file.");
            var networks = new List<List<string[]>>();
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var space = line.IndexOf(' ');
                var key = space < 0 ? line : line.Substring(0, space);
                var fields = new[] { key }.Concat((space < 0 ? "" : line.Substring(space + 1)).Split('|').Select(c => c.Trim())).ToArray();
                if (key == "network") networks.Add(new List<string[]>());
                if (networks.Count > 0) networks[networks.Count - 1].Add(fields);
            }
            return networks.Select(c => c.ToArray()).ToArray();
        }

        public static string[] Module(int network, string id)
        {
            var line = Networks()[network].FirstOrDefault(c => c[0] == "module" && c[1] == id);
            if (line == null) throw new InvalidOperationException("Module " + id + " is not on the network.");
            return line;
        }

        public static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class OrbitServer
    {
        private List<OrbitNetwork> _networks = new List<OrbitNetwork>();

        public bool Connected { get; private set; }

        public OrbitNetworks Networks { get { return new OrbitNetworks(_networks); } }

        public bool DynamicInProgress { get { return _networks.Any(c => c.Dynamic.Running); } }

        public void Connect()
        {
            _networks = OrbitSettings.Networks().Select((c, i) => new OrbitNetwork(i, c[0][1], c[0].Contains("dynamic"), c[0].Contains("dynamic2"))).ToList();
            Connected = true;
        }

        public void Disconnect()
        {
            Connected = false;
        }

        /// <summary>Starts the collection of every network whose dynamic mode is enabled and prepared.</summary>
        public void StartAllDynamic()
        {
            foreach (var network in _networks.Where(c => c.Dynamic.Enabled)) network.Dynamic.Start(network);
        }

        public string GetErrorString(int error)
        {
            switch (error)
            {
                case OrbitSettings.NoError: return "No error";
                case OrbitSettings.NotPrepared: return "Dynamic collection was not prepared";
                case OrbitSettings.NotBurstCapable: return "Module is not read burst capable";
                default: return "Unknown error " + error;
            }
        }
    }

    public class OrbitNetworks
    {
        private readonly List<OrbitNetwork> _networks;

        internal OrbitNetworks(List<OrbitNetwork> networks) { _networks = networks; }

        public int Count { get { return _networks.Count; } }

        public OrbitNetwork this[int index] { get { return _networks[index]; } }
    }

    public class OrbitNetwork
    {
        internal OrbitNetwork(int index, string description, bool dynamic, bool dynamic2)
        {
            Description = description;
            DynamicCapable = dynamic;
            Dynamic2Capable = dynamic2;
            Modules = new OrbitModules(index);
            Dynamic = new OrbitDynamic();
        }

        public string Description { get; private set; }
        public eNetSpeed NetSpeed { get; set; }
        public bool DynamicCapable { get; private set; }
        public bool Dynamic2Capable { get; private set; }
        public OrbitModules Modules { get; private set; }
        public OrbitDynamic Dynamic { get; private set; }
    }

    public class OrbitModules
    {
        private readonly int _network;
        private readonly HashSet<string> _added = new HashSet<string>();
        private List<OrbitModule> _modules;

        internal OrbitModules(int network)
        {
            _network = network;
            Ping();
        }

        public int Count { get { return _modules.Count; } }

        public OrbitModule this[int index] { get { return _modules[index]; } }

        public bool Notifying { get; private set; }

        /// <summary>The number of burst-capable modules from the start of the network.</summary>
        public int ReadBurstCapable
        {
            get { return OrbitSettings.Networks()[_network].Where(IsOnNetwork).TakeWhile(c => c.Contains("burst")).Count(); }
        }

        public OrbitReadBurstResults ReadBurstData { get; private set; }

        /// <summary>Re-reads the module list from the settings.</summary>
        public void Ping()
        {
            _modules = OrbitSettings.Networks()[_network].Where(IsOnNetwork)
                .Select(c => c[2] == "wcm" ? new OrbitModuleWCM(_network, c[1]) : new OrbitModule(_network, c[1])).ToList();
        }

        /// <summary>Adds the modules waiting to be added; returns how many modules the network has.</summary>
        public int FindHotswapped()
        {
            foreach (var line in Waiting()) _added.Add(line[1]);
            Ping();
            return Count;
        }

        /// <summary>Waits up to 5 s for a waiting module and adds it; false when none arrives.</summary>
        public bool NotifyAddModule()
        {
            Notifying = true;
            try
            {
                var end = DateTime.UtcNow.AddSeconds(5);
                while (DateTime.UtcNow < end)
                {
                    var line = Waiting().FirstOrDefault();
                    if (line != null)
                    {
                        _added.Add(line[1]);
                        Ping();
                        return true;
                    }
                    Thread.Sleep(100);
                }
                return false;
            }
            finally
            {
                Notifying = false;
            }
        }

        public void ReadBurst()
        {
            var count = ReadBurstCapable;
            ReadBurstData = new OrbitReadBurstResults(count == 0 ? OrbitSettings.NotBurstCapable : OrbitSettings.NoError,
                _modules.Take(count).Select(c => c.ReadingInUnits).ToArray());
        }

        private IEnumerable<string[]> Waiting()
        {
            return OrbitSettings.Networks()[_network].Where(c => c[0] == "module" && c.Contains("waiting") && !_added.Contains(c[1]));
        }

        private bool IsOnNetwork(string[] line)
        {
            return line[0] == "module" && (!line.Contains("waiting") || _added.Contains(line[1]));
        }
    }

    public class OrbitModule
    {
        protected readonly int Network;

        internal OrbitModule(int network, string id)
        {
            Network = network;
            ModuleID = id;
        }

        public string ModuleID { get; private set; }

        public double ReadingInUnits { get { return OrbitSettings.Number(OrbitSettings.Module(Network, ModuleID)[4]); } }

        public int ReadingInCounts { get { return int.Parse(OrbitSettings.Module(Network, ModuleID)[3], CultureInfo.InvariantCulture); } }

        public eModuleType ModuleType { get { return OrbitSettings.Module(Network, ModuleID)[2] == "wcm" ? eModuleType.eWCM : 0; } }
    }

    public class OrbitModuleWCM : OrbitModule
    {
        internal OrbitModuleWCM(int network, string id) : base(network, id) { }

        public OrbitWCMDevices Devices { get { return new OrbitWCMDevices(this); } }

        /// <summary>The device and channel lines that follow this module's line.</summary>
        internal string[][] Lines(string key)
        {
            return OrbitSettings.Networks()[Network].SkipWhile(c => !(c[0] == "module" && c[1] == ModuleID)).Skip(1)
                .TakeWhile(c => c[0] != "module").Where(c => c[0] == key).ToArray();
        }
    }

    public class OrbitWCMDevices
    {
        private readonly OrbitModuleWCM _module;

        internal OrbitWCMDevices(OrbitModuleWCM module) { _module = module; }

        public OrbitWCMDevice this[int index] { get { return new OrbitWCMDevice(_module, index); } }
    }

    public class OrbitWCMDevice
    {
        private readonly OrbitModuleWCM _module;
        private readonly int _index;

        internal OrbitWCMDevice(OrbitModuleWCM module, int index)
        {
            _module = module;
            _index = index;
        }

        public eWCM_DeviceStatus ConnectionStatus
        {
            get
            {
                var line = _module.Lines("device").FirstOrDefault(c => c[1] == _index.ToString(CultureInfo.InvariantCulture));
                if (line == null) throw new InvalidOperationException("WCM device " + _index + " does not exist.");
                return (eWCM_DeviceStatus)Enum.Parse(typeof(eWCM_DeviceStatus), line[2]);
            }
        }

        public OrbitChannelReadings ReadAllChannels()
        {
            return Read(-1);
        }

        public OrbitChannelReadings ReadAllChannels(eRead3_ControlCode controlCode)
        {
            return Read(-1);
        }

        /// <summary>The channels whose bit is set in the mask, in channel order.</summary>
        public OrbitChannelReadings Read(int mask)
        {
            return new OrbitChannelReadings(_module.Lines("channel")
                .Where(c => (mask & (1 << int.Parse(c[1], CultureInfo.InvariantCulture))) != 0)
                .Select(c => new OrbitChannelReading(OrbitSettings.Number(c[4]), c[5] == "ok" ? 0 : eReadingError.eSensorNotExist, int.Parse(c[6], CultureInfo.InvariantCulture)))
                .ToArray());
        }

        public OrbitChannelReadings Read(int mask, eRead3_ControlCode controlCode, eRead3_UOM uom)
        {
            return Read(mask);
        }

        public OrbitChannelData GetChannelData(int channel)
        {
            var line = _module.Lines("channel").First(c => c[1] == channel.ToString(CultureInfo.InvariantCulture));
            return new OrbitChannelData(line[2], OrbitSettings.Number(line[3]));
        }
    }

    public class OrbitChannelReadings
    {
        private readonly OrbitChannelReading[] _readings;

        internal OrbitChannelReadings(OrbitChannelReading[] readings) { _readings = readings; }

        public OrbitChannelReading this[int index] { get { return _readings[index]; } }
    }

    public class OrbitChannelReading
    {
        internal OrbitChannelReading(double reading, eReadingError status, int tag)
        {
            Reading = reading;
            Status = status;
            TagNumber = tag;
        }

        public double Reading { get; private set; }
        public eReadingError Status { get; private set; }
        public int TagNumber { get; private set; }
    }

    public class OrbitChannelData
    {
        internal OrbitChannelData(string identity, double stroke)
        {
            ChannelIdentity = identity;
            Stroke = stroke;
        }

        public string ChannelIdentity { get; private set; }
        public double Stroke { get; private set; }
    }

    public class OrbitDynamic
    {
        private bool _prepared;

        public eDynamicRate DynamicRate { get; set; }
        public int NumberOfModules { get; set; }
        public int CollectionSize { get; set; }
        public int DynamicInterval { get; set; }
        public eDynamicMode DynamicMode { get; set; }
        public bool Enabled { get; set; }
        public OrbitDynamicData DynamicData { get; private set; }
        internal bool Running { get; private set; }

        public void Prepare()
        {
            _prepared = Enabled;
        }

        /// <summary>Collects CollectionSize readings of the first NumberOfModules modules on a background thread.</summary>
        internal void Start(OrbitNetwork network)
        {
            if (!_prepared)
            {
                DynamicData = new OrbitDynamicData(OrbitSettings.NotPrepared, new double[0, 0]);
                return;
            }
            Running = true;
            var period = (DynamicRate == eDynamicRate.e200Hz ? 5 : 10) + DynamicInterval;
            var modules = Enumerable.Range(0, Math.Min(NumberOfModules, network.Modules.Count)).Select(c => network.Modules[c]).ToArray();
            var size = CollectionSize;
            new Thread(() =>
            {
                var data = new double[modules.Length, size];
                for (var reading = 0; reading < size; reading++)
                {
                    for (var module = 0; module < modules.Length; module++) data[module, reading] = modules[module].ReadingInUnits;
                    Thread.Sleep(period);
                }
                DynamicData = new OrbitDynamicData(OrbitSettings.NoError, data);
                _prepared = false;
                Running = false;
            }) { IsBackground = true }.Start();
        }
    }

    public class OrbitDynamicData
    {
        private readonly double[,] _data;

        internal OrbitDynamicData(int status, double[,] data)
        {
            CollectionStatus = status;
            _data = data;
        }

        public int CollectionStatus { get; private set; }
        public int ModuleCount { get { return _data.GetLength(0); } }
        public int ReadingCount { get { return _data.GetLength(1); } }
        public double this[int module, int reading] { get { return _data[module, reading]; } }
    }

    public class OrbitReadBurstResults
    {
        private readonly double[] _readings;

        internal OrbitReadBurstResults(int error, double[] readings)
        {
            Error = error;
            _readings = readings;
        }

        public int Error { get; private set; }
        public int NumberOfModules { get { return _readings.Length; } }
        public double GetReadingUOM(int module) { return _readings[module]; }
        public int GetReadingError(int module) { return OrbitSettings.NoError; }
    }
}
