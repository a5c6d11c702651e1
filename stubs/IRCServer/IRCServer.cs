// Stand-in for the IRC server (the rehabilitation platform's server): a .NET Remoting host that
// serves one session folder: Config.xml (the game settings), session.txt (the patient and session),
// profile.txt (the custom profile parameters), tracking.txt (a recorded tracker, one frame a line)
// and log.txt (every logging call, also printed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using IIRC;
using IIRC.AdaptiveDifficultyComputation;
using IIRC.Biomechanics;
using IIRC.Diagnostics;

namespace IRCServer
{
    public class Session
    {
        readonly object m_Lock = new object();
        public string Folder { get; }

        public Session(string folder) { Folder = Path.GetFullPath(folder); }

        string PathOf(string file) => Path.Combine(Folder, file);

        public Dictionary<string, string> Read(string file)
        {
            lock (m_Lock)
            {
                var values = new Dictionary<string, string>();
                if (!File.Exists(PathOf(file))) return values;
                foreach (var line in File.ReadAllLines(PathOf(file)))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
                return values;
            }
        }

        public void Store(string key, string value)
        {
            lock (m_Lock)
            {
                var profile = Read("profile.txt");
                profile[key] = value;
                File.WriteAllLines(PathOf("profile.txt"), profile.Select(p => p.Key + "=" + p.Value));
            }
        }

        public void Log(string line)
        {
            lock (m_Lock)
            {
                File.AppendAllText(PathOf("log.txt"), line + Environment.NewLine);
                Console.WriteLine("[irc] " + line);
            }
        }

        public string[] TrackingLines() =>
            File.Exists(PathOf("tracking.txt")) ? File.ReadAllLines(PathOf("tracking.txt")).Where(l => l.Trim().Length > 0).ToArray() : new string[0];
    }

    public class IRCConnection : MarshalByRefObject, IIRCConnection, IDiagnostics
    {
        readonly Session m_Session;
        public IRCConnection(Session session) { m_Session = session; }
        public override object InitializeLifetimeService() => null;

        string SessionValue(string key) => m_Session.Read("session.txt").TryGetValue(key, out var v) ? v : "";
        static T Parse<T>(string value, T unknown) where T : struct => Enum.TryParse(value, true, out T result) ? result : unknown;

        public string getConfigFilePath() => m_Session.Folder;
        public PareticSide getPareticSide() => Parse(SessionValue("pareticSide"), PareticSide.Unknows);
        public Gender getPatientGender() => Parse(SessionValue("gender"), Gender.NOT_SPECIFIED);
        public TrackingMode GetCurrentTrackingMode() => Parse(SessionValue("trackingMode"), TrackingMode.UNKNOWN);
        public string getLocalSessionId() => "nickname=" + SessionValue("nickname") + ";gameID=" + SessionValue("gameID");

        public int TestConnectivity(string msg)
        {
            m_Session.Log("TestConnectivity " + msg);
            return 0;
        }
        public void SimulationCompleted() => m_Session.Log("SimulationCompleted");
        public void SimulationAborted() => m_Session.Log("SimulationAborted");
        public void PauseLogging() => m_Session.Log("PauseLogging");
        public void StartLogging() => m_Session.Log("StartLogging");
        public void ApplyLogSettings(ulong sections) => m_Session.Log("ApplyLogSettings " + sections);
        public void RegisterGamePlayEventLegend(string key, string legend) => m_Session.Log("RegisterGamePlayEventLegend " + key + " " + legend);
        public void RegisterGamePlayEvent(string key, string message) => m_Session.Log("RegisterGamePlayEvent " + key + " " + message);
        public void RecordDiagnosticIndex(string key, string value) => m_Session.Log("RecordDiagnosticIndex " + key + " " + value);

        public void overwriteConfigFile(GameSettings gs) => ObjectSerializer.SerializeObject(gs, Path.Combine(m_Session.Folder, "Config.xml"));

        public bool StoreCustomProfileParameter(string key, string value)
        {
            m_Session.Store(key, value);
            return true;
        }
        public string GetCustomProfileParameter(string key) => m_Session.Read("profile.txt").TryGetValue(key, out var v) ? v : string.Empty;
    }

    public class DifficultyComputation : MarshalByRefObject, IAdaptiveDifficultyComputation
    {
        readonly Session m_Session;
        readonly List<string> m_Pes = new List<string>();
        readonly Dictionary<string, float> m_Pushed = new Dictionary<string, float>();
        readonly Dictionary<string, float> m_Dms = new Dictionary<string, float>();
        readonly List<KeyValuePair<string, string>> m_Relations = new List<KeyValuePair<string, string>>();
        float m_Target = 0.5f;

        public DifficultyComputation(Session session) { m_Session = session; }
        public override object InitializeLifetimeService() => null;

        public ADC_Strategies Strategy { get; private set; }
        public void SetADCStrategy(ADC_Strategies strategy) => Strategy = strategy;
        public void SetTargetPerformance(float target) => m_Target = target;
        public void PushPerformanceEstimator(string key) { if (!m_Pes.Contains(key)) m_Pes.Add(key); }
        public void PushDifficultyModulator(string key, float value) => m_Pushed[key] = m_Dms[key] = value;
        public void CreateDirectRelation(string pe, string dm) => m_Relations.Add(new KeyValuePair<string, string>(pe, dm));

        public ListDictionary ComputeDifficulty(ListDictionary pes)
        {
            lock (m_Dms)
            {
                foreach (var relation in m_Relations)
                    if (pes.Contains(relation.Key) && m_Dms.ContainsKey(relation.Value))
                    {
                        float moved = m_Dms[relation.Value] + (Convert.ToSingle(pes[relation.Key]) - m_Target) / 2f;
                        m_Dms[relation.Value] = Math.Max(0f, Math.Min(1f, moved));
                    }
                return Dms();
            }
        }

        ListDictionary Dms()
        {
            var result = new ListDictionary();
            foreach (var dm in m_Dms) result.Add(dm.Key, dm.Value);
            return result;
        }

        public void SaveBaseline()
        {
            foreach (var dm in m_Dms) m_Session.Store("adc_" + dm.Key, dm.Value.ToString(CultureInfo.InvariantCulture));
        }

        public ListDictionary RecoverBaseline()
        {
            var profile = m_Session.Read("profile.txt");
            foreach (var dm in m_Pushed)
                m_Dms[dm.Key] = profile.TryGetValue("adc_" + dm.Key, out var stored) ? float.Parse(stored, CultureInfo.InvariantCulture) : dm.Value;
            return Dms();
        }
    }

    public class BiomechanicalModel : MarshalByRefObject, IBiomechanics
    {
        readonly Session m_Session;
        string[] m_Lines;
        int m_Next;

        public BiomechanicalModel(Session session) { m_Session = session; }
        public override object InitializeLifetimeService() => null;

        public void Map_H_Anim2(ref Queue messages)
        {
            lock (this)
            {
                if (m_Lines == null) m_Lines = m_Session.TrackingLines();
                if (m_Lines.Length == 0) return;
                string line = m_Lines[m_Next];
                m_Next = (m_Next + 1) % m_Lines.Length;
                foreach (var part in line.Split(';'))
                {
                    var message = ParseMessage(part.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                    if (message != null) messages.Enqueue(message);
                }
            }
        }

        public static BiomechanicalIRCMessage ParseMessage(string[] t)
        {
            if (t.Length >= 5 && t[0] == "joint")
                return new IDirectJointController
                {
                    joint_name = t[1],
                    position = string.Join(" ", t, 2, 3),
                    orientation_info = t.Length > 5 ? t[5] : "",
                    orientation = t.Length > 6 ? string.Join(" ", t, 6, t.Length - 6) : ""
                };
            if (t.Length == 3 && t[0] == "anatomy")
                return new IAnatomyController { part_name = t[1], value = float.Parse(t[2], CultureInfo.InvariantCulture) };
            if (t.Length == 3 && t[0] == "controller")
                return new IGenericController { controller_name = t[1], amount = float.Parse(t[2], CultureInfo.InvariantCulture) };
            return null;
        }
    }

    public class Server : IDisposable
    {
        readonly List<TcpChannel> m_Channels = new List<TcpChannel>();
        readonly List<MarshalByRefObject> m_Served = new List<MarshalByRefObject>();

        public Server(string sessionFolder)
        {
            var session = new Session(sessionFolder);
            foreach (int port in new[] { 18083, 18082 })
            {
                var properties = new Hashtable { ["port"] = port, ["name"] = "irc" + port };
                var serverSink = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
                var channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverSink);
                ChannelServices.RegisterChannel(channel, false);
                m_Channels.Add(channel);
            }
            Serve(new IRCConnection(session), "IRCConnection.rem");
            Serve(new DifficultyComputation(session), "DifficultyComputation.rem");
            Serve(new BiomechanicalModel(session), "BiomechanicalModel.rem");
        }

        void Serve(MarshalByRefObject served, string uri)
        {
            RemotingServices.Marshal(served, uri);
            m_Served.Add(served);
        }

        public void Dispose()
        {
            foreach (var served in m_Served) RemotingServices.Disconnect(served);
            foreach (var channel in m_Channels)
            {
                channel.StopListening(null);
                ChannelServices.UnregisterChannel(channel);
            }
        }
    }
}
