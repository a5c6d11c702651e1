// The host's part: Breakout.exe <session folder> builds the game's scene, feeds the player's input
// from <session folder>/keys.txt and runs frames of 0.02 s until the game quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Breakout
{
    /// <summary>
    /// The player's hands on keyboard, buttons and sliders: each keys.txt line
    /// "&lt;second&gt; &lt;action&gt; [value]" is done once the game clock reaches it.
    /// </summary>
    public class HostInput : MonoBehaviour
    {
        public List<string[]> pending = new List<string[]>();
        float _nextReport;

        void Update()
        {
            foreach (var line in pending.Where(l => float.Parse(l[0], CultureInfo.InvariantCulture) <= Time.time).ToList())
            {
                pending.Remove(line);
                Console.WriteLine("[input] " + string.Join(" ", line.Skip(1)));
                Do(line[1], line.Length > 2 ? float.Parse(line[2], CultureInfo.InvariantCulture) : 0f);
            }
            if (Time.time >= _nextReport && GameMgr.Instance != null && GameMgr.Instance._State == GameMgr.GAME_STATE.RUN)
            {
                _nextReport = Time.time + 1f;
                Console.WriteLine("[paddle] x=" + GameObject.FindGameObjectWithTag("Player").transform.position.x.ToString("0.00", CultureInfo.InvariantCulture));
            }
        }

        static Slider FindSlider(string name) => Resources.FindObjectsOfTypeAll<Slider>().First(s => s.name == name);

        static void Do(string action, float value)
        {
            switch (action)
            {
                case "Escape": Input.Press(KeyCode.Escape); break;
                case "D": Input.Press(KeyCode.D); break;
                case "V": Input.Press(KeyCode.V); break;
                case "next": UIHelper.Instance.NextTip(); break;
                case "previous": UIHelper.Instance.PreviousTip(); break;
                case "quit": Resources.FindObjectsOfTypeAll<RankingHUD>().First().applicationQuit(); break;
                case "ballslider":
                    FindSlider("BallSpeedSlider").value = value;
                    UIHelper.Instance.UpdateSpeedBallSliderValue();
                    break;
                case "capsuleslider":
                    FindSlider("PaddleSpeedSlider").value = value;
                    UIHelper.Instance.UpdateCapsuleSliderValue();
                    break;
                default: Debug.LogWarning("Unknown input: " + action); break;
            }
        }
    }

    public static class Program
    {
        public const float FrameTime = 0.02f;

        /// <summary>Builds the scene for a session folder; the IRC server must already serve it.</summary>
        public static void Build(string sessionFolder)
        {
            Scene.Register();
            Scene.BuildMain();
            var input = new GameObject("HostInput").AddComponent<HostInput>();
            string keys = Path.Combine(sessionFolder, "keys.txt");
            if (File.Exists(keys))
                input.pending = File.ReadAllLines(keys).Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).Where(l => l.Length >= 2).ToList();
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Breakout.exe <session folder>");
                return 2;
            }
            Build(args[0]);
            int frames = EngineLoop.Run(FrameTime, 200000);
            Console.WriteLine("[host] " + (Application.HasQuit ? "the game quit" : "stopped") + " after " + frames + " frames");
            return Application.HasQuit ? 0 : 1;
        }
    }
}
