// Stand-in for the IRC client library (the rehabilitation platform's client types): the enums,
// GameSettings with its XML serializer, the serializable biomechanical messages and the remoting
// interfaces that IRC_Proxy calls. The server side is stubs/IRCServer.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace IIRC
{
    public enum PareticSide { LEFT, RIGHT, Unknows }

    public enum Gender { NOT_SPECIFIED, MALE, FEMALE, UNSPECIFIED = NOT_SPECIFIED, Unknows = NOT_SPECIFIED }

    public enum TrackingMode { UNKNOWN, UPPER_BODY, FULL_BODY }

    [Serializable]
    public class GameSettings
    {
        public string Language = "en-US";
        public int ScreenWidth = 1280;
        public int ScreenHeight = 720;
    }

    public static class ObjectSerializer
    {
        public static T DeSerializeObject<T>(string path)
        {
            using (var stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static void SerializeObject<T>(T obj, string path)
        {
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
        }
    }

    public interface IIRCConnection
    {
        string getConfigFilePath();
        PareticSide getPareticSide();
        Gender getPatientGender();
        int TestConnectivity(string msg);
        void SimulationCompleted();
        void SimulationAborted();
        string getLocalSessionId();
        TrackingMode GetCurrentTrackingMode();
        void overwriteConfigFile(GameSettings gs);
        void PauseLogging();
        void StartLogging();
        void RegisterGamePlayEventLegend(string key, string legend);
        void RegisterGamePlayEvent(string key, string message);
        void ApplyLogSettings(ulong sections);
        bool StoreCustomProfileParameter(string key, string value);
        string GetCustomProfileParameter(string key);
    }
}

namespace IIRC.Diagnostics
{
    public interface IDiagnostics
    {
        void RecordDiagnosticIndex(string key, string value);
    }
}

namespace IIRC.AdaptiveDifficultyComputation
{
    public enum ADC_Strategies { DIRECT }

    public interface IAdaptiveDifficultyComputation
    {
        void SetADCStrategy(ADC_Strategies strategy);
        void SetTargetPerformance(float target);
        void PushPerformanceEstimator(string key);
        void PushDifficultyModulator(string key, float value);
        void CreateDirectRelation(string pe, string dm);
        ListDictionary ComputeDifficulty(ListDictionary pes);
        void SaveBaseline();
        ListDictionary RecoverBaseline();
    }
}

namespace IIRC.Biomechanics
{
    [Serializable]
    public abstract class BiomechanicalIRCMessage
    {
        public abstract string getLabel();
        public abstract string getValue();
    }

    [Serializable]
    public class IDirectJointController : BiomechanicalIRCMessage
    {
        public string joint_name;
        public string position;
        public string orientation_info;
        public string orientation;
        public override string getLabel() => joint_name;
        public override string getValue() => position;
    }

    [Serializable]
    public class IAnatomyController : BiomechanicalIRCMessage
    {
        public string part_name;
        public float value;
        public override string getLabel() => part_name;
        public override string getValue() => value.ToString(CultureInfo.InvariantCulture);
    }

    [Serializable]
    public class IGenericController : BiomechanicalIRCMessage
    {
        public string controller_name;
        public float amount;
        public override string getLabel() => controller_name;
        public override string getValue() => amount.ToString(CultureInfo.InvariantCulture);
    }

    public interface IBiomechanics
    {
        void Map_H_Anim2(ref Queue messages);
    }
}
