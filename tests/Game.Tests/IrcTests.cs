/*
 * Tests the game's proxy layer end to end. A SessionFolder writes the session files and Serve
 * starts a server on them. Scenes are built with Scene.Obj, and EngineLoop.Frame advances time so
 * tracking lines reach the mappers and proxy calls complete. Assertions read transforms, the
 * static GenericControllers dictionary, files the server writes back, and console text captured by
 * SessionFolder.Printed. The proxy singleton and the static dictionary outlive a single test, so
 * each test relies on the constructor's reset.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Breakout;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class IrcTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so this runs before each one; without it, frames
    /// and controller values from an earlier test would carry into the next.
    /// </summary>
    public IrcTests()
    {
        EngineLoop.Reset();
        H_Anim_GenericController.GenericControllers.Clear();
    }

    static T Mapper<T>(string name, Transform parent) where T : Component =>
        Scene.Obj(name, parent, Vector3.zero, typeof(T)).GetComponent<T>();

    /// <summary>The test thread's culture for a while, e.g. one that writes decimals with a comma.</summary>
    sealed class Culture : System.IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the culture from
        /// before the switch, ready for Dispose to restore.
        /// </summary>
        readonly System.Globalization.CultureInfo m_Previous = Thread.CurrentThread.CurrentCulture;
        public Culture(string name) { Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name); }
        public void Dispose() { Thread.CurrentThread.CurrentCulture = m_Previous; }
    }

    /// <summary>
    /// Derived from the mapper base only to reach its static helpers; the empty overrides are not
    /// called by these tests.
    /// </summary>
    class Orientation : H_Anim_Mapper
    {
        public static Quaternion Parse(string text) => parseIRCOrientation(text);
        public static Quaternion Normalized(Quaternion q)
        {
            NormalizeQuaternion(ref q);
            return q;
        }
        public override void Map(IIRC.Biomechanics.BiomechanicalIRCMessage message) { }
        public override void GetLabel() { }
    }

    [Fact]
    public void J19_TrackedMessagesReachEveryEnabledMapper()
    {
        // There is one tracking line per frame, with entries split by semicolons. The second line
        // gives l_wrist_pos a NaN x and sets l_hand_flexion to 0, and "other" is never registered
        // as a controller key.
        const string tracking = "joint l_wrist_pos 0.5 1.2 -0.3;joint r_wrist_pos 0.1 0.2 0.3;joint l_elbow 0 0 0 YPR 30 20 10;" +
            "joint r_elbow 0 0 0 Quaternion 0 0.7071068 0 0.7071068;controller l_wrist_confidence 1;controller other 5;anatomy l_hand_flexion 0.8;joint head 0.1 1.6 0.2\n" +
            "joint l_wrist_pos NaN 1 1;anatomy l_hand_flexion 0\n";
        // de-DE writes one half as 0,5, so the values asserted below come out only if the tracking
        // numbers are read the same way under any thread culture.
        using (new Culture("de-DE"))
        using (new SessionFolder(tracking: tracking).Serve())
        {
            var root = Scene.Obj("controller", null, new Vector3(0, 1, 0), typeof(H_Anim_Controller)).GetComponent<H_Anim_Controller>().Set("DebugMsg", true);
            // Worked: the sample x of 0.5 comes out as -0.5, y is 1.5 (the root's y of 1 plus
            // Height 0.5), and z is Depth 2 rather than the sample's 1.2 and -0.3. The NaN frame
            // leaves x at -0.5.
            var wrist = Mapper<H_Anim_Generic>("wrist", Scene.Obj("pins", root.transform, Vector3.zero).transform);
            wrist.HAnimJoint = H_Anim_Specification.HAnimJoints.l_wrist_pos;
            wrist.HeightConstraint = wrist.DepthConstraint = true;
            wrist.Height = 0.5f;
            wrist.Depth = 2f;
            // Worked: 0.1 0.2 0.3 becomes local (-0.2, 0.4, 0.6), with x negated and each axis
            // doubled by retargetingFactor 2.
            var scaled = Mapper<H_Anim_Mapper_Position>("scaled", root.transform);
            scaled.HAnimJoint = H_Anim_Specification.HAnimJoints.r_wrist_pos;
            scaled.retargetingFactor = 2f;
            // The second line has no r_wrist_pos, so after two frames this filter has had one
            // sample. That is compared below with a fresh filter fed -0.1 once.
            var filtered = Mapper<H_Anim_Mapper_Position>("filtered", root.transform);
            filtered.HAnimJoint = H_Anim_Specification.HAnimJoints.r_wrist_pos;
            filtered.Filter = true;
            filtered.positionVariance = filtered.velocityVariance = 0.01;
            filtered.positionMeasurementVariance = filtered.velocityMeasurementVariance = 0.1;
            var elbow = Mapper<H_Anim_Mapper_Joint>("elbow", root.transform);
            elbow.HAnimJoint = H_Anim_Specification.HAnimJoints.l_elbow;
            var rolled = Mapper<H_Anim_Mapper_Joint>("rolled", root.transform);
            rolled.HAnimJoint = H_Anim_Specification.HAnimJoints.l_elbow;
            // The roll constraint is checked only by its effect: the right axis matches the
            // unconstrained elbow and the up axis does not.
            rolled.rollContraint = true;
            rolled.rollCorrectionAmount = 30f;
            var mirrored = Mapper<H_Anim_Mapper_Joint>("mirrored", root.transform);
            mirrored.HAnimJoint = H_Anim_Specification.HAnimJoints.r_elbow;
            mirrored.mirror = true;
            var grasp = Mapper<H_Anim_Mapper_GraspGesture>("grasp", root.transform);
            var head = Mapper<CustomJointMapper>("head", root.transform);
            head.CustomLabel = "head";
            var off = Mapper<CustomJointMapper>("off", root.transform);
            off.CustomLabel = "head";
            // A disabled mapper with the same label gets no sample, so its kposition stays zero.
            off.enabled = false;
            Mapper<H_Anim_GenericController>("controllers", root.transform);
            // Only keys already present are updated: l_wrist_confidence goes from 0 to 1, while
            // "other 5" adds no entry.
            H_Anim_GenericController.GenericControllers.Add("l_wrist_confidence", 0f);
            var grasps = new List<bool>();
            grasp.L_hand_Grasp = new H_Anim_Mapper_GraspGesture.L_hand_graspEvent();
            // Flexion 0.8 in the first line and 0 in the second raise the event with true, then
            // false.
            grasp.L_hand_Grasp.AddListener(grasps.Add);

            // With DebugMsg on, the raw entries appear in the captured text, unregistered ones
            // included.
            string printed = SessionFolder.Printed(() =>
            {
                EngineLoop.Frame(0.02f);
                EngineLoop.Frame(0.02f);
            });

            Assert.Equal(new Vector3(-0.5f, 1.5f, 2f), wrist.transform.position);
            Assert.Equal(new Vector3(-0.2f, 0.4f, 0.6f), scaled.transform.localPosition);
            // The elbow's expected rotation is the parsed YPR orientation with x and y negated,
            // then inverted.
            Quaternion k = Orientation.Parse("YPR 30 20 10");
            Assert.Equal(Quaternion.Inverse(new Quaternion(-k.x, -k.y, k.z, k.w)), elbow.transform.rotation);
            Assert.Equal(elbow.transform.right, rolled.transform.right);
            Assert.NotEqual(elbow.transform.up, rolled.transform.up);
            // (0,1,0,0) is a 180° turn about Y, applied on both sides of the inverted sample for
            // the mirrored joint.
            var flip = new Quaternion(0, 1, 0, 0);
            Assert.Equal(flip * Quaternion.Inverse(new Quaternion(0, 0.7071068f, 0, 0.7071068f)) * flip, mirrored.transform.rotation);
            Assert.Equal(1f, H_Anim_GenericController.GenericControllers["l_wrist_confidence"]);
            Assert.False(H_Anim_GenericController.GenericControllers.ContainsKey("other"));
            // The head sample 0.1 1.6 0.2 arrives with x negated, as the wrist samples do.
            Assert.Equal(new Vector3(-0.1f, 1.6f, 0.2f), head.kposition);
            Assert.Equal(Vector3.zero, off.kposition);
            Assert.Equal(new[] { true, false }, grasps);
            Assert.Equal(0f, grasp.l_hand_flexion);
            Assert.Contains("l_wrist_pos 0.5 1.2 -0.3", printed);
            Assert.Contains("other 5", printed);

            var once = new KalmanFilter_1DPosition { positionVariance = 0.01, velocityVariance = 0.01, positionMeasurementVariance = 0.1, velocityMeasurementVariance = 0.1 };
            Assert.Equal(once.Filter(-0.1f), filtered.transform.localPosition.x);
            // After 100 more frames the filtered position is expected to sit on the sample, -0.1
            // and 0.3, to two decimals.
            for (int i = 0; i < 100; i++) EngineLoop.Frame(0.02f);
            Assert.Equal(-0.1f, filtered.transform.localPosition.x, 2);
            Assert.Equal(0.3f, filtered.transform.localPosition.z, 2);
        }
    }

    [Fact]
    public void OrientationParsingAndNormalizing()
    {
        Assert.Equal(Quaternion.Euler(0, -90, 0), Orientation.Parse("YPR 90 unknown unknown"));
        // Worked: YPR 10 20 30 becomes -30° about Z, times -10° about Y, times 20 - 90 = -70°
        // about X, in that order.
        Assert.Equal(Quaternion.Euler(0, 0, -30) * Quaternion.Euler(0, -10, 0) * Quaternion.Euler(20 - 90, 0, 0), Orientation.Parse("YPR 10 20 30"));
        Quaternion q = Orientation.Parse("Quaternion 0.1 0.2 0.3 0.9");
        // Quaternion text keeps w and negates x, y and z.
        Assert.Equal("-0.1 -0.2 -0.3 0.9", string.Join(" ", q.x, q.y, q.z, q.w));
        // Too few values, or a prefix other than YPR or Quaternion, throws ArgumentException.
        Assert.Throws<System.ArgumentException>(() => Orientation.Parse("YPR 1 2"));
        Assert.Throws<System.ArgumentException>(() => Orientation.Parse("Quaternion 1 2 3"));
        Assert.Throws<System.ArgumentException>(() => Orientation.Parse("Euler 1 2 3"));
        // (0,3,0,4) has length 5, so each part is divided by 5.
        Quaternion n = Orientation.Normalized(new Quaternion(0, 3, 0, 4));
        Assert.Equal("0 0.6 0 0.8", string.Join(" ", n.x, n.y, n.z, n.w));
    }

    static Slider Slider(string name) => Scene.Obj(name, null, Vector3.zero, typeof(Slider)).GetComponent<Slider>();

    [Fact]
    public void J21_DifficultyFollowsThePickRatios()
    {
        using (var session = new SessionFolder().Serve())
        {
            Singleton<IRC_Proxy>.Instance.Awake_IRC();
            var adc = Scene.Obj("adc", null, Vector3.zero, typeof(DifficultyLevelController)).GetComponent<DifficultyLevelController>();
            adc.slider_performance = Slider("performance").gameObject;
            adc.slider_performance_l = Slider("performance l").gameObject;
            adc.slider_performance_r = Slider("performance r").gameObject;
            adc.level = Slider("level").gameObject;
            adc.height_l = Slider("height l").gameObject;
            adc.height_r = Slider("height r").gameObject;
            EngineLoop.Frame(0.02f);
            var irc = Singleton<IRC_Proxy>.Instance;
            Assert.Equal(0.2f, irc.getDifficultyModulatorValue("level"));

            // Worked: 3 picked out of 3 + 1 stars gives an overall performance of 0.75.
            adc.PickedStars = 3;
            adc.NonPickedStars = 1;
            adc.TotalPickedStarsLeft = 1;
            adc.TotalGeneratedStarsLeft = 4;
            adc.ComputeDifficulty(true);
            Assert.Equal(0.75f, adc.slider_performance.GetComponent<Slider>().value);
            Assert.Equal(0.25f, adc.slider_performance_l.GetComponent<Slider>().value);
            Assert.Equal(0.5f, adc.slider_performance_r.GetComponent<Slider>().value);
            Assert.Equal(4, adc.TotalGeneratedStars);
            // The proxy updates modulators in the background, so this polls IsThinking for at most
            // 500 × 10 ms = 5 s before reading them.
            for (int i = 0; i < 500 && irc.IsThinking(); i++) Thread.Sleep(10);
            Assert.False(irc.IsThinking());
            // level rises from 0.2 by 0.125 and height_left falls from 0.2 by 0.125, while
            // height_right keeps 0.2.
            Assert.Equal(0.325f, irc.getDifficultyModulatorValue("level"), 4);
            Assert.Equal(0.075f, irc.getDifficultyModulatorValue("height_left"), 4);
            Assert.Equal(0.2f, irc.getDifficultyModulatorValue("height_right"), 4);

            adc.PickedStars = 1;
            adc.NonPickedStars = 1;
            // With false, the level slider shows the modulator value left by the previous
            // computation.
            adc.ComputeDifficulty(false);
            Assert.Equal(0.325f, adc.level.GetComponent<Slider>().value, 4);
            // Worked: (0.325 + 0.2) / 2 = 0.2625.
            Assert.Equal((0.325f + 0.2f) / 2f, adc.CalculateDifficultyAverage(new List<string> { "level", "height_right" }), 4);
            for (int i = 0; i < 500 && irc.IsThinking(); i++) Thread.Sleep(10);

            // Modulators are saved in profile.txt under their names with an adc_ prefix.
            irc.SaveADCParms();
            Assert.Contains("adc_level=0.325", session.Read("profile.txt"));
            adc.ComputeDifficulty(false);
            Assert.Equal(6, adc.TotalGeneratedStars);
        }
    }

    [Fact]
    public void J22_IrcCallsReachTheServerAndComeBack()
    {
        using (var session = new SessionFolder(gender: "FEMALE", profile: "previousScores=5 7 9\nscore_0=10\nscore_1=20\n").Serve())
        {
            var irc = Singleton<IRC_Proxy>.Instance;
            // Awake_IRC reads gender, paretic side, tracking mode and the ids from session.txt,
            // and the language from Config.xml, all written by SessionFolder.
            irc.Awake_IRC();
            Assert.Equal(IIRC.Gender.FEMALE, irc.gender);
            Assert.Equal(IIRC.PareticSide.RIGHT, irc.pareticSide);
            Assert.Equal("en-US", irc.gameSettings.Language);
            Assert.Equal(0, irc.TestConnectivity("ping"));
            irc.GetLocalSessionID(out string nickname, out string gameID);
            Assert.Equal("tester/42", nickname + "/" + gameID);
            Assert.Equal(IIRC.TrackingMode.UPPER_BODY, irc.GetCurrentTrackingMode());
            irc.OverwriteSettings(new IIRC.GameSettings { Language = "es-ES", ScreenWidth = 640, ScreenHeight = 480 });
            Assert.Equal("es-ES", IIRC.ObjectSerializer.DeSerializeObject<IIRC.GameSettings>(session.File("Config.xml")).Language);
            irc.RegisterGamePlayEventLegend("hit", "Brick hit");
            irc.RegisterGamePlayEvent("hit", "3");
            irc.GetPreviousScores(out int[] scores);
            Assert.Equal(new[] { 5, 7, 9 }, scores);
            irc.SendAssessment("good");
            irc.RegisterMIMSEntry("score", "12");
            irc.SimulationAborted();
            Assert.True(irc.simulationResolved);
            // log.txt holds one line per call the server logged, in call order. GetPreviousScores
            // and SendAssessment add none, and RegisterMIMSEntry appears as RecordDiagnosticIndex.
            Assert.Equal("TestConnectivity ping|RegisterGamePlayEventLegend hit Brick hit|RegisterGamePlayEvent hit 3|RecordDiagnosticIndex score 12|SimulationAborted",
                string.Join("|", File.ReadAllLines(session.File("log.txt"))));
            Assert.Contains("assessment=good", session.Read("profile.txt"));

            // score_0 to score_4 are read through the proxy; the three that the profile lacks come
            // back as "0".
            var mims = new MimsComunication();
            Assert.Equal(new[] { "10", "20", "0", "0", "0" }, mims.GetPreviousScores());
            Assert.Equal(175, mims.GetPlayerHeight());
            irc.StoreCustomProfileParameter("player_height", "181");
            Assert.Equal(181, mims.GetPlayerHeight());
            // StoreScores needs GameMgr.Instance set; afterwards the five stored scores run in
            // descending order.
            GameMgr.Instance = new GameObject("mgr").AddComponent<GameMgr>();
            mims.StoreScores();
            Assert.Equal("20 10 0 0 0", string.Join(" ", Enumerable.Range(0, 5).Select(i => irc.GetCustomProfileParameter("score_" + i))));
        }
    }

    [Fact]
    public void WithoutAServerTheProxySaysSoAndTheControllerGoesOn()
    {
        // Serve is not called here, so there is no server: the connection failure is printed, and
        // the frame after it must not throw.
        string printed = SessionFolder.Printed(() =>
        {
            Singleton<IRC_Proxy>.Instance.Awake_IRC();
            var root = Scene.Obj("controller", null, Vector3.zero, typeof(H_Anim_Controller));
            Mapper<CustomJointMapper>("head", root.transform).CustomLabel = "head";
            EngineLoop.Frame(0.02f);
        });
        Assert.Contains("Unable to Conect to IRC", printed);
        Assert.DoesNotContain("[exception]", printed);

        SessionFolder.Printed(Application.Quit);
        Assert.True(Application.HasQuit);
    }
}
