using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
    [Fact]
    public void J01_SessionStartReadsSettingsProfileAndBuildsTheLevel()
    {
        using (var session = new SessionFolder(profile: "sessionDuration=90\nlast_level_played=1\nADC_sld_ball=0.5\n").Serve())
        {
            var run = GameRun.In(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.Put("screen", Screen.width + "x" + Screen.height);
                GameRun.Put("state", GameMgr.Instance._State.ToString());
                GameRun.Put("level", GameMgr.Instance.CurrentLvl.LevelIndex);
                GameRun.Put("bricks", GameObject.FindGameObjectsWithTag("Brick").Length);
                GameRun.Put("medium", GameObject.Find("MEDIUM") != null);
                GameRun.Put("ballSpeed", GameMgr.Instance.BallSpeedValue);
            });
            Assert.DoesNotContain("[exception]", run.Out);
            Assert.Equal("800x600", run.Get<string>("screen"));
            Assert.Equal("INSTRUCTIONS", run.Get<string>("state"));
            Assert.Equal(1, run.Get<int>("level"));
            Assert.Equal(8, run.Get<int>("bricks"));
            Assert.True(run.Get<bool>("medium"));
            Assert.Equal(8f, run.Get<float>("ballSpeed"));
            Assert.Contains("[text] TipTitle: Bonus brick", run.Out);
            Assert.Equal("ApplyLogSettings 31\nStartLogging\n", session.Read("log.txt").Replace("\r", ""));
        }
    }
}
