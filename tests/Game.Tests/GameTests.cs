/*
 * Runs the Breakout game end to end, one scenario per test. Each test builds a SessionFolder from
 * profile, language, gender, tracking or key-script text and serves it. It then runs a body
 * through Run, stepping the game with GameRun.Play and GameRun.Frames and recording values with
 * GameRun.Put. After the run it checks those values, the UI log in run.Out (lines such as [show],
 * [hide] and [text]), and files the session writes. The helpers read GameMgr's private pools by
 * field-name string, so renaming those fields breaks every test that uses them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Breakout;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    /// <summary>
    /// The body is a CrossAppDomainDelegate, so it takes no arguments and returns nothing; results
    /// leave it only through GameRun.Put and come back through run.Get. Every test goes through
    /// this wrapper, so a run whose output carries an [exception] marker fails even when all later
    /// assertions would pass.
    /// </summary>
    static GameRun Run(SessionFolder session, System.CrossAppDomainDelegate body)
    {
        var run = GameRun.In(session, body);
        Assert.DoesNotContain("[exception]", run.Out);
        return run;
    }

    /// <summary>
    /// Returns the pool itself, not only live bricks; bricks broken in a test stay in the list, so
    /// callers filter on activeSelf where only live bricks matter.
    /// </summary>
    static List<Brick> Bricks() => GameRun.Field<List<Brick>>(GameMgr.Instance, "_brickPoolList");
    /// <summary>
    /// Unlike the brick pool, this list shrinks when one of several balls is lost (J06 expects a
    /// count of 1 afterwards), so Balls()[0] is the surviving original ball there.
    /// </summary>
    static List<Ball> Balls() => GameRun.Field<List<Ball>>(GameMgr.Instance, "_ballList");
    /// <summary>
    /// First throws when no active brick of the type exists, so a layout change that drops a type
    /// fails the test here, not at an assertion.
    /// </summary>
    static Brick BrickOf(Brick.B_TYPE type) => Bricks().First(b => b.gameObject.activeSelf && b._Type == type);
    /// <summary>
    /// Looked up by tag on each access; the ball counts as riding the paddle when its parent is
    /// this transform.
    /// </summary>
    static Transform Player => GameObject.FindGameObjectWithTag("Player").transform;

    /// <summary>
    /// With a profile setting the duration to 90, the last level to 1 and the ball slider to 0.5,
    /// the game waits in INSTRUCTIONS with level 1 built: eight Brick-tagged objects, MEDIUM
    /// present, floor material ground1 and ball speed 8.
    /// </summary>
    [Fact]
    public void J01_SessionStartReadsSettingsProfileAndBuildsTheLevel()
    {
        using (var session = new SessionFolder(profile: "sessionDuration=90\nlast_level_played=1\nADC_sld_ball=0.5\n").Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.Put("screen", Screen.width + "x" + Screen.height);
                GameRun.Put("state", GameMgr.Instance._State.ToString());
                GameRun.Put("level", GameMgr.Instance.CurrentLvl.LevelIndex);
                GameRun.Put("bricks", GameObject.FindGameObjectsWithTag("Brick").Length);
                // Both checks are combined so the value holds only for the level-1 layout; J08
                // shows level 0 builds SMALL instead of MEDIUM.
                GameRun.Put("medium", GameObject.Find("MEDIUM") != null && GameObject.Find("SMALL") == null);
                GameRun.Put("ground", GameObject.FindGameObjectWithTag("Floor").GetComponent<Renderer>().material.name);
                GameRun.Put("ballSpeed", GameMgr.Instance.BallSpeedValue);
                GameRun.Put("duration", GameRun.Field<float>(GameMgr.Instance, "_sessionDuration"));
            });
            Assert.Equal("800x600", run.Get<string>("screen"));
            Assert.Equal("INSTRUCTIONS", run.Get<string>("state"));
            Assert.Equal(1, run.Get<int>("level"));
            Assert.Equal(8, run.Get<int>("bricks"));
            Assert.True(run.Get<bool>("medium"));
            Assert.Equal("ground1", run.Get<string>("ground"));
            Assert.Equal(8f, run.Get<float>("ballSpeed"));
            Assert.Equal(90f, run.Get<float>("duration"));
            Assert.Contains("[text] TipTitle: Bonus brick", run.Out);
            // The log must hold exactly these two lines in this order, so any extra startup
            // logging changes this assertion.
            Assert.Equal("ApplyLogSettings 31|StartLogging", string.Join("|", File.ReadAllLines(session.File("log.txt"))));
        }
    }

    /// <summary>
    /// With no profile at all, the duration field reads 600 and the level index 0, against 90 and 1
    /// when the profile sets them in J01.
    /// </summary>
    [Fact]
    public void SessionDurationDefaultsTo600AndEmptyProfileStartsAtLevelZero()
    {
        using (var session = new SessionFolder().Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.Put("duration", GameRun.Field<float>(GameMgr.Instance, "_sessionDuration"));
                GameRun.Put("level", GameMgr.Instance.CurrentLvl.LevelIndex);
            });
            Assert.Equal(600f, run.Get<float>("duration"));
            Assert.Equal(0, run.Get<int>("level"));
        }
    }

    /// <summary>
    /// Walks the tips in a Spanish session. From the first tip, the calls go Next to 2, Previous to
    /// 1, then Next three times to reach the fourth, whose button text becomes Jugar. One more
    /// NextTip there hides the panel and moves the state from INSTRUCTIONS to RUN.
    /// </summary>
    [Fact]
    public void J02_TipsArePagedInTheSessionLanguageAndTheLastNextStartsTheGame()
    {
        using (var session = new SessionFolder(language: "es-ES").Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                UIHelper.Instance.NextTip();
                UIHelper.Instance.PreviousTip();
                UIHelper.Instance.NextTip();
                UIHelper.Instance.NextTip();
                UIHelper.Instance.NextTip();
                GameRun.Put("before", GameMgr.Instance._State.ToString());
                UIHelper.Instance.NextTip();
                GameRun.Put("after", GameMgr.Instance._State.ToString());
                // Escape after the start pauses the game (see J09). Reopening the instructions
                // from the pause and pressing Escape closes them but leaves the state PAUSED, not
                // RUN.
                GameRun.Frames(0.1f);
                Input.Press(KeyCode.Escape);
                GameRun.Frames(0.1f);
                UIHelper.Instance.ShowInstructions(true);
                GameRun.Put("shown", UIHelper.Instance.ShowingInstructions);
                Input.Press(KeyCode.Escape);
                GameRun.Frames(0.1f);
                GameRun.Put("closed", !UIHelper.Instance.ShowingInstructions && GameMgr.Instance._State == GameMgr.GAME_STATE.PAUSED);
            });
            // Builds a transcript from run.Out, keeping only tip texts, NextButton texts and any
            // line naming PreviousButton or Instructions, trimmed, so unrelated UI lines do not
            // shift the expected order.
            string screen = string.Join("|", run.Out.Split('\n').Where(l => l.StartsWith("[text] Tip") || l.StartsWith("[text] NextButton") || l.Contains("PreviousButton") || l.Contains("Instructions")).Select(l => l.Trim()));
            // At start the panel is hidden, filled with the first tip and then shown.
            // PreviousButton is hidden on the first tip and shown on later ones. NextButton reads
            // Siguiente, then Jugar on the last tip, then Continuar once the panel closes.
            // Reopening repeats the first-tip sequence and closing sets Continuar again.
            Assert.Equal("[hide] Instructions|[text] TipTitle: ¡Bienvenido!|[text] TipBody: Rompe todos los ladrillos con la bola.|[hide] PreviousButton|[text] NextButton: Siguiente|[show] Instructions|" +
                "[text] TipTitle: Tu pala|[text] TipBody: Inclina el cuerpo a la izquierda o a la derecha para mover la pala.|[show] PreviousButton|" +
                "[hide] PreviousButton|[text] TipTitle: ¡Bienvenido!|[text] TipBody: Rompe todos los ladrillos con la bola.|" +
                "[text] TipTitle: Tu pala|[text] TipBody: Inclina el cuerpo a la izquierda o a la derecha para mover la pala.|[show] PreviousButton|" +
                "[text] TipTitle: Ladrillo normal|[text] TipBody: Se rompe con un golpe.|" +
                "[text] TipTitle: Ladrillo duro|[text] TipBody: Necesita dos golpes.|[text] NextButton: Jugar|" +
                "[hide] Instructions|[text] NextButton: Continuar|" +
                "[show] Instructions|[text] TipTitle: ¡Bienvenido!|[text] TipBody: Rompe todos los ladrillos con la bola.|[hide] PreviousButton|[text] NextButton: Siguiente|" +
                "[hide] Instructions|[text] NextButton: Continuar", screen);
            Assert.Equal("INSTRUCTIONS", run.Get<string>("before"));
            Assert.Equal("RUN", run.Get<string>("after"));
            Assert.True(run.Get<bool>("shown"));
            Assert.True(run.Get<bool>("closed"));
        }
    }

    /// <summary>
    /// With the ball slider at 0.5, the ball rides the paddle through a 3-2-1 countdown, launches
    /// upward at speed 8, and then reflects off the side wall, the top wall and the paddle.
    /// </summary>
    [Fact]
    public void J03_BallCountsDownLaunchesAndBouncesOffWallsAndPaddle()
    {
        using (var session = new SessionFolder(profile: "ADC_sld_ball=0.5\n").Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.StartPlaying();
                var ball = Balls()[0];
                // Read right after StartPlaying, before the countdown ends, while the ball is
                // still parented to the paddle.
                GameRun.Put("riding", ball.transform.parent == Player);
                GameRun.Frames(0.5f);
                var countdown = GameObject.Find("Canvas/Countdown");
                // Half a second into the countdown the label's scale x reads 1.5 and its alpha
                // 0.5, both rounded to one decimal.
                GameRun.Put("tween", countdown.transform.localScale.x.ToString("0.0") + " " + countdown.GetComponent<Text>().color.a.ToString("0.0"));
                // 0.5 + 2.6 = 3.1 seconds after StartPlaying, so the launch has happened. By then
                // the ball is reparented to BallPool, moves mostly forward (Dir.z above 0.8) and
                // has played aud_ball_01.
                GameRun.Frames(2.6f);
                GameRun.Put("launched", ball.transform.parent.name + " " + ball.Speed + " " + (ball.Dir.z > 0.8f) + " " + GameRun.Sound);
                Vector3 from = ball.transform.position;
                GameRun.Frames(0.1f);
                // Expected about 0.8 because the speed is 8 and the step is 0.1 s: 8 × 0.1 = 0.8.
                GameRun.Put("moved", (ball.transform.position - from).magnitude);

                // Placed near the left wall and heading left; a bounce shows as positive x with z
                // still positive, and the recorded sound must be the regular-wall clip.
                ball.InitBall(new Vector3(-5.6f, 0.5f, 5), new Vector2(-0.6f, 0.8f));
                GameRun.Frames(0.1f);
                GameRun.Put("side", ball.Dir.x > 0 && ball.Dir.z > 0 ? GameRun.Sound : "no bounce");
                // Placed near the top and heading up; the bounce keeps x positive and turns z
                // negative.
                ball.InitBall(new Vector3(0, 0.5f, 13.6f), new Vector2(0.6f, 0.8f));
                GameRun.Frames(0.1f);
                GameRun.Put("top", ball.Dir.x > 0 && ball.Dir.z < 0);
                // Dropped straight down 0.8 right of the paddle centre; the expected outgoing
                // direction is (0.6, 0, 1) normalized, so the hit offset, not the incoming
                // direction, sets the angle.
                ball.InitBall(Player.position + new Vector3(0.8f, 0.5f, 0.6f), new Vector2(0f, -1f));
                GameRun.Frames(0.1f);
                GameRun.Put("paddle", ball.Dir.ToString());
                // Widens the left wall and moves the paddle against it before dropping the ball
                // 0.8 left of centre.
                GameObject.Find("LeftWall").transform.localScale = new Vector3(1, 0.6f, 20);
                Player.position = new Vector3(-4.9f, 0, -2);
                // This left-side hit must still leave with the same positive-x direction as the
                // right-side hit at 138, so a ball hit beside the wall is not sent into it.
                ball.InitBall(Player.position + new Vector3(-0.8f, 0.5f, 0.6f), new Vector2(0f, -1f));
                GameRun.Frames(0.04f);
                GameRun.Put("nearWall", ball.Dir.ToString());
            });
            // Keeps only countdown and level lines; the Level: 1 text appears between the 3 and
            // the 2.
            Assert.Contains("[show] Countdown|[text] Countdown: 3|[text] Level: 1|[text] Countdown: 2|[text] Countdown: 1|[hide] Countdown",
                string.Join("|", run.Out.Split('\n').Select(l => l.Trim()).Where(l => l.Contains("Countdown") || l.Contains("Level:"))));
            Assert.True(run.Get<bool>("riding"));
            Assert.Equal("BallPool 8 True aud_ball_01", run.Get<string>("launched"));
            Assert.Equal(0.8f, run.Get<float>("moved"), 2);
            Assert.Equal("aud_ball_regular_wall", run.Get<string>("side"));
            Assert.True(run.Get<bool>("top"));
            Assert.Equal(new Vector3(0.6f, 0, 1).normalized.ToString(), run.Get<string>("paddle"));
            Assert.Equal(new Vector3(0.6f, 0, 1).normalized.ToString(), run.Get<string>("nearWall"));
            Assert.Equal("1.5 0.5", run.Get<string>("tween"));
        }
    }

    /// <summary>
    /// Hits bricks directly with SolveBrickCollision and records, after each hit, whether the brick
    /// is still active, the running score and the last sound.
    /// </summary>
    [Fact]
    public void J04_BricksTakeDamageScoreAndExplodeByType()
    {
        using (var session = new SessionFolder().Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                var ball = Balls()[0];
                var mgr = GameMgr.Instance;
                var results = new List<string>();
                // A regular brick breaks on one hit for 1 point. Its normal particle system plays
                // once and uses the first gradient in the manager's gradient list.
                var regular = BrickOf(Brick.B_TYPE.REGULAR);
                regular.SolveBrickCollision(ball);
                var particles = GameRun.Field<List<GameObject>>(mgr, "_normalParticlePoolList")[0].GetComponent<ParticleSystem>();
                bool gradient = particles.colorOverLifetime.color == GameRun.Field<List<Gradient>>(mgr, "_particleGradientList")[0];
                results.Add("regular " + regular.gameObject.activeSelf + " " + mgr.Score + " " + GameRun.Sound + " " + particles.playCount + " " + gradient);
                var hard = BrickOf(Brick.B_TYPE.HARD);
                hard.SolveBrickCollision(ball);
                // A hard brick survives its first hit, scoring 1 (total 2) with aud_crack, and its
                // material name starts at cracked 0.
                results.Add("hard " + hard.gameObject.activeSelf + " " + mgr.Score + " " + GameRun.Sound + " " + hard.GetComponent<Renderer>().material.name);
                // After half a second the material name reads cracked 2, so the crack state
                // advances over time, not on the hit.
                GameRun.Frames(0.5f);
                results.Add("cracks " + hard.GetComponent<Renderer>().material.name);
                // The second hit breaks the hard brick for 3 more points, taking the total from 2
                // to 5.
                hard.SolveBrickCollision(ball);
                results.Add("hard " + hard.gameObject.activeSelf + " " + mgr.Score + " " + GameRun.Sound);
                var gold = BrickOf(Brick.B_TYPE.INDESTRUCTIBLE);
                // Two hits leave the indestructible brick active and the score at 5, with the
                // gold-brick sound.
                gold.SolveBrickCollision(ball);
                gold.SolveBrickCollision(ball);
                results.Add("gold " + gold.gameObject.activeSelf + " " + mgr.Score + " " + GameRun.Sound);
                var bonus = BrickOf(Brick.B_TYPE.PUP_BONUS);
                // The bonus brick is turned into a HARD brick and hit by a SUPERBALL: it breaks on
                // the first hit for 3 points (5 to 8) and plays the superball particles once.
                ball.SetMode(Ball.B_MODE.SUPERBALL);
                bonus.SetupBrick(Brick.B_TYPE.HARD);
                bonus.SolveBrickCollision(ball);
                var superParticles = GameRun.Field<List<GameObject>>(mgr, "_superballParticlePoolList")[0].GetComponent<ParticleSystem>();
                results.Add("super " + bonus.gameObject.activeSelf + " " + mgr.Score + " " + superParticles.playCount);
                GameRun.Put("results", string.Join("|", results));
            });
            Assert.Equal("regular False 1 aud_brick_01 1 True|hard True 2 aud_crack cracked 0|cracks cracked 2|hard False 5 aud_brick_01|gold True 5 aud_gold_brick_01|super False 8 1",
                run.Get<string>("results"));
        }
    }

    /// <summary>
    /// Places a bonus brick at x 0 and a regular brick at x 1.5 and fires the ball straight up at x
    /// 0.75, midway between them, so one contact reaches both.
    /// </summary>
    [Fact]
    public void BonusBrickScoresTwoAndOneContactOnTwoBricksBreaksBothThenCoolsDown()
    {
        using (var session = new SessionFolder().Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.StartPlaying();
                GameRun.Frames(3.1f);
                var ball = Balls()[0];
                var left = BrickOf(Brick.B_TYPE.PUP_BONUS);
                var right = BrickOf(Brick.B_TYPE.REGULAR);
                left.transform.position = new Vector3(0, 0.5f, 5);
                right.transform.position = new Vector3(1.5f, 0.5f, 5);
                ball.InitBall(new Vector3(0.75f, 0.5f, 4.45f), new Vector2(0, 1));
                GameRun.Frames(0.04f);
                // Both bricks break within 0.04 s. The score reaches 3 (2 for the bonus brick plus
                // 1 for the regular one), and the ball flags itself to skip brick collisions.
                GameRun.Put("hit", left.gameObject.activeSelf + " " + right.gameObject.activeSelf + " " + GameMgr.Instance.Score + " " + GameRun.Field<bool>(ball, "_avoidBrickCollisions"));
                // 0.2 s later the flag has cleared, so the skip lasts less than that.
                GameRun.Frames(0.2f);
                GameRun.Put("cooled", GameRun.Field<bool>(ball, "_avoidBrickCollisions"));
            });
            Assert.Equal("False False 3 True", run.Get<string>("hit"));
            Assert.False(run.Get<bool>("cooled"));
        }
    }

    /// <summary>
    /// Replaces Level1's powerup list with a single ADDBALL entry before the first frames. That
    /// list triggers the error line checked at 279, yet the bonus spawn below still follows a
    /// four-way split.
    /// </summary>
    [Fact]
    public void J05_PowerupsSpawnFallAndTakeEffectWhenCaught()
    {
        using (var session = new SessionFolder().Serve())
        {
            var run = Run(session, () =>
            {
                Breakout.Program.Build(GameRun.Session);
                GameObject.Find("Level1").GetComponent<LevelDescr>().Set("_powerupDescrList", new List<LevelDescr.PowerupDescr> { new LevelDescr.PowerupDescr { _Type = Powerup.PU_TYPE.ADDBALL, _Prob = 0.9f } });
                GameRun.Frames(0.1f);
                var mgr = GameMgr.Instance;
                var pool = GameRun.Field<List<Powerup>>(mgr, "_powerupPoolList");
                // Finds the first seed in 0..9999 whose first Random.value lies in (0.3, 0.6] and
                // discards its second draw. Re-seeding then reads that second draw into second, so
                // both later hits see the same draw sequence.
                int seed = Enumerable.Range(0, 10000).First(s => { Random.InitState(s); float v = Random.value; Random.value.ToString(); return v > 0.3f && v <= 0.6f; });
                Random.InitState(seed);
                Random.value.ToString();
                float second = Random.value;
                Random.InitState(seed);
                // With this seed a regular brick spawns no powerup (regular is 0) while the bonus
                // brick at 246 spawns exactly one (Single).
                BrickOf(Brick.B_TYPE.REGULAR).SolveBrickCollision(Balls()[0]);
                GameRun.Put("regular", pool.Count(p => p.gameObject.activeSelf));
                Random.InitState(seed);
                BrickOf(Brick.B_TYPE.PUP_BONUS).SolveBrickCollision(Balls()[0]);
                // Zeroes the spawn chance after the bonus spawn, so bricks broken later in this
                // run cannot add powerups by chance and the pool counts below stay predictable.
                mgr.Set("_powerupSpawnChance", 0f);
                var spawned = pool.Single(p => p.gameObject.activeSelf);
                // Cumulative bounds 0.4, 0.7 and 0.85 on the second draw. For example, second =
                // 0.5 gives ENLARGER and 0.9 gives FIREBALL.
                var expected = second <= 0.4f ? Powerup.PU_TYPE.ADDBALL : second <= 0.7f ? Powerup.PU_TYPE.ENLARGER : second <= 0.85f ? Powerup.PU_TYPE.SUPERBALL : Powerup.PU_TYPE.FIREBALL;
                GameRun.Put("bonus", spawned._Type == expected);
                float z = spawned.transform.position.z;
                GameRun.Frames(0.2f);
                GameRun.Put("falls", spawned.transform.position.z < z);
                // After nine more seconds the powerup has fallen into the death zone: it is
                // inactive and the manager's pool index is back to 0.
                GameRun.Frames(9f);
                GameRun.Put("deathZone", spawned.gameObject.activeSelf + " " + GameRun.Field<int>(mgr, "_currentPowerupPoolIndex"));

                GameRun.StartPlaying();
                var effects = new List<string>();
                var capsule = mgr.PlayerC.Capsule.transform;
                foreach (var type in new[] { Powerup.PU_TYPE.ADDBALL, Powerup.PU_TYPE.SUPERBALL, Powerup.PU_TYPE.FIREBALL, Powerup.PU_TYPE.ENLARGER })
                {
                    // Each powerup is spawned 2 units ahead of the paddle and given a second to be
                    // caught.
                    mgr.SpawnPowerup(Player.position + new Vector3(0, 0.5f, 2f), type);
                    GameRun.Frames(1f);
                    // Pausing every ball after each catch keeps them still in later frames, so the
                    // recorded modes come from the catches alone.
                    foreach (var ball in Balls()) ball.Pause(true);
                    // Modes are sorted so the text does not depend on list order. ADDBALL gives
                    // two REGULAR balls, SUPERBALL and then FIREBALL each change one ball, and
                    // ENLARGER scales the capsule to 1.5.
                    effects.Add(type + ":" + string.Join(",", Balls().Select(b => b.Mode.ToString()).OrderBy(m => m)) + ":" + capsule.localScale.y);
                }
                // Ten seconds later the capsule's y scale is back to 1, so the enlarger effect
                // wears off within that time.
                GameRun.Frames(10f);
                effects.Add("shrunk:" + capsule.localScale.y);
                GameRun.Put("effects", string.Join("|", effects));
                for (int i = 0; i < 4; i++) mgr.SpawnPowerup(new Vector3(0, 0.5f, 10), Powerup.PU_TYPE.ADDBALL);
                // After four more spawns the pool holds seven entries, three of them instantiated
                // at run time, which Unity marks with the (Clone) name suffix.
                GameRun.Put("pool", pool.Count + " " + pool.Count(p => p.name == "PowerupPrefab(Clone)"));
                var falling = pool.Where(p => p.gameObject.activeSelf).ToList();
                // Freeing one falling powerup and spawning again puts the FIREBALL into that freed
                // entry, while the other three stay active as ADDBALL.
                mgr.PowerupDestroyed(falling[0]);
                mgr.SpawnPowerup(new Vector3(3, 0.5f, 12), Powerup.PU_TYPE.FIREBALL);
                GameRun.Put("reused", string.Join(" ", falling.Select(p => p.gameObject.activeSelf + ":" + p._Type)));
                // CleanupPowerups leaves no pool entry active.
                mgr.CleanupPowerups();
                GameRun.Put("cleaned", pool.Count(p => p.gameObject.activeSelf));
            });
            Assert.Contains("[error] Review powerup chance list for lvl: 1", run.Out);
            Assert.Equal(0, run.Get<int>("regular"));
            Assert.True(run.Get<bool>("bonus"));
            Assert.True(run.Get<bool>("falls"));
            Assert.Equal("False 0", run.Get<string>("deathZone"));
            Assert.Equal("ADDBALL:REGULAR,REGULAR:1|SUPERBALL:REGULAR,SUPERBALL:1|FIREBALL:FIREBALL,SUPERBALL:1|ENLARGER:FIREBALL,SUPERBALL:1.5|shrunk:1", run.Get<string>("effects"));
            Assert.Equal("7 3", run.Get<string>("pool"));
            Assert.Equal("True:FIREBALL True:ADDBALL True:ADDBALL True:ADDBALL", run.Get<string>("reused"));
            Assert.Equal(0, run.Get<int>("cleaned"));
        }
    }

    /// <summary>
    /// A fireball hit at z 10.5 destroys the hard brick at once. It also destroys the regular brick
    /// at x 0 and the bonus brick but spares the regular brick beyond x 2. The explosion plays once
    /// at the ball's z with aud_explosion.
    /// </summary>
    [Fact]
    public void FireballExplosionDamagesTheBricksAround()
    {
        using (var session = new SessionFolder().Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                var ball = Balls()[0];
                ball.SetMode(Ball.B_MODE.FIREBALL);
                var hard = BrickOf(Brick.B_TYPE.HARD);
                var near = Bricks().First(b => b._Type == Brick.B_TYPE.REGULAR && b.transform.position.x == 0);
                var far = Bricks().First(b => b._Type == Brick.B_TYPE.REGULAR && b.transform.position.x > 2);
                var bonus = BrickOf(Brick.B_TYPE.PUP_BONUS);
                ball.transform.position = new Vector3(0, 0.5f, 10.5f);
                hard.SolveBrickCollision(ball);
                var fire = GameRun.Field<ParticleSystem>(GameMgr.Instance, "_fireBallExplosionPs");
                GameRun.Put("result", hard.gameObject.activeSelf + " " + near.gameObject.activeSelf + " " + far.gameObject.activeSelf + " " + bonus.gameObject.activeSelf + " " + fire.playCount + " " + fire.transform.position.z + " " + GameRun.Sound);
            });
            Assert.Equal("False False True False 1 10.5 aud_explosion", run.Get<string>("result"));
        }
    }

    /// <summary>
    /// Loses the only ball and then one of two balls, checking that the two cases are handled
    /// differently.
    /// </summary>
    [Fact]
    public void J06_DeathZoneRespawnsTheOnlyBallAndRemovesOneOfSeveral()
    {
        using (var session = new SessionFolder().Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.StartPlaying();
                GameRun.Frames(3.1f);
                var mgr = GameMgr.Instance;
                var ball = Balls()[0];
                // Moves the paddle off centre and leaves an enlarger falling, so the respawn's
                // effect on both can be seen.
                Player.position = new Vector3(3, 0, -2);
                mgr.SpawnPowerup(new Vector3(-4, 0.5f, 10), Powerup.PU_TYPE.ENLARGER);
                ball.InitBall(new Vector3(0, 0.5f, -3.7f), new Vector2(0, -1));
                GameRun.Frames(0.1f);
                // Losing the only ball parents it back to the paddle, re-centres the paddle at x
                // 0, clears the falling powerup (index 0) and keeps one ball.
                GameRun.Put("respawn", (ball.transform.parent == Player) + " " + Player.position.x + " " + GameRun.Field<int>(mgr, "_currentPowerupPoolIndex") + " " + Balls().Count);
                GameRun.Frames(3.1f);
                // After the relaunch, ADDBALL adds a second ball, which is the one dropped into
                // the death zone.
                mgr.SetPowerupEffect(Powerup.PU_TYPE.ADDBALL);
                var lost = Balls()[1];
                lost.InitBall(new Vector3(0, 0.5f, -3.7f), new Vector2(0, -1));
                GameRun.Frames(0.1f);
                // With two balls, the lost one is deactivated and removed from the list, and the
                // original ball stays first.
                GameRun.Put("removed", Balls().Count + " " + lost.gameObject.activeSelf + " " + (Balls()[0] == ball));
            });
            Assert.Equal("True 0 0 1", run.Get<string>("respawn"));
            Assert.Equal("1 False True", run.Get<string>("removed"));
        }
    }

    /// <summary>
    /// Tracking puts the head 0.2 left of the trunk. The paddle stays at 0 during the instructions,
    /// is near -2 one second after StartPlaying and stops between -5 and -4.9 at the wall.
    /// </summary>
    [Fact]
    public void J07_PaddleFollowsTheLeanUntilAWall()
    {
        using (var session = new SessionFolder(tracking: "joint head -0.2 1.6 0.1;joint trunk 0 1.2 0\n").Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(1f);
                GameRun.Put("idle", Player.position.x);
                GameRun.StartPlaying();
                GameRun.Frames(1f);
                GameRun.Put("moving", Player.position.x);
                GameRun.Frames(2f);
                GameRun.Put("wall", Player.position.x);
                GameRun.Put("axes", Object.FindObjectOfType<Equilibrium>().Axes.ToString());
                GameRun.Put("gizmo", GameObject.Find("HCI_Gizmo").transform.localPosition.ToString());
            });
            Assert.Equal(0f, run.Get<float>("idle"));
            Assert.InRange(run.Get<float>("moving"), -2.1f, -1.9f);
            Assert.InRange(run.Get<float>("wall"), -5.0f, -4.9f);
            // The gizmo sits at 100 times the lean axes: -0.20 × 100 = -20 and -0.10 × 100 = -10.
            Assert.Equal("(-0.20, -0.10)", run.Get<string>("axes"));
            Assert.Equal("(-20.00, -10.00, 0.00)", run.Get<string>("gizmo"));
        }
    }

    /// <summary>
    /// Breaks every active brick except indestructible ones with one hit each. A SUPERBALL breaks
    /// even hard-type bricks in one hit (J04), and ToList fixes the targets before the first hit
    /// changes any brick.
    /// </summary>
    static void ClearLevel()
    {
        var ball = Balls()[0];
        ball.SetMode(Ball.B_MODE.SUPERBALL);
        foreach (var brick in Bricks().Where(b => b.gameObject.activeSelf && b._Type != Brick.B_TYPE.INDESTRUCTIBLE).ToList())
            brick.SolveBrickCollision(ball);
    }

    /// <summary>
    /// Starts from level 1, clears it, and checks the finished panel. Level 2 then starts in RUN
    /// after 3.1 s. Clearing level 2 wraps back to level 0 in INSTRUCTIONS, which goes to RUN on
    /// its own after 8.1 s with no tip calls.
    /// </summary>
    [Fact]
    public void J08_LevelFinishedShowsThePanelAndGoesOnToTheNextLevel()
    {
        using (var session = new SessionFolder(profile: "last_level_played=1\n").Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.StartPlaying();
                GameRun.Frames(3.1f);
                ClearLevel();
                var mgr = GameMgr.Instance;
                // Right after the clear, the manager is in LEVEL_FINISHED and the ball's private
                // state reads DISSAPEAR, spelled as in the code.
                GameRun.Put("finished", mgr._State + " " + GameRun.Field<object>(Balls()[0], "_state"));
                GameRun.Frames(1f);
                // One second later the ground texture offset reads about 0.5, checked to one
                // decimal.
                GameRun.Put("scroll", mgr.CurrentLvl.GroundMat.mainTextureOffset.x);
                GameRun.Frames(3.1f);
                // Level 2 goes straight to RUN with the MEDIUM layout and 12 active bricks.
                GameRun.Put("level2", mgr.CurrentLvl.LevelIndex + " " + mgr._State + " " + (GameObject.Find("MEDIUM") != null) + " " + Bricks().Count(b => b.gameObject.activeSelf));
                ClearLevel();
                GameRun.Frames(4.1f);
                // After level 2 the game returns to level index 0 with the SMALL layout, 6
                // Brick-tagged objects and the English tips shown again.
                GameRun.Put("level0", mgr.CurrentLvl.LevelIndex + " " + mgr._State + " " + (GameObject.Find("MEDIUM") == null) + " " + (GameObject.Find("SMALL") != null) + " " + GameObject.FindGameObjectsWithTag("Brick").Length);
                GameRun.Frames(8.1f);
                GameRun.Put("started", mgr._State.ToString());
            });
            Assert.Matches(@"\[show\] LevelFinishedPanel", run.Out);
            // The closing phrase is one of three, so the pattern accepts any of them.
            Assert.Matches(@"\[text\] LevelFinishedText: You finished level 2\. (Well done!|Great job!|Keep it up!)", run.Out);
            Assert.Equal("LEVEL_FINISHED DISSAPEAR", run.Get<string>("finished"));
            Assert.Equal(0.5f, run.Get<float>("scroll"), 1);
            Assert.Equal("2 RUN True 12", run.Get<string>("level2"));
            Assert.Equal("0 INSTRUCTIONS True True 6", run.Get<string>("level0"));
            Assert.Contains("[text] TipTitle: Welcome!", run.Out);
            Assert.Equal("RUN", run.Get<string>("started"));
        }
    }

    /// <summary>
    /// Escape pauses the ball, a falling powerup and the paddle, hides the female avatar's skinned
    /// mesh and shows the cursor; a second Escape reverses all of it.
    /// </summary>
    [Fact]
    public void J09_EscapePausesAndResumesBallsPowerupsAndPaddle()
    {
        using (var session = new SessionFolder(gender: "FEMALE", tracking: "joint head -0.05 1.6 0.1;joint trunk 0 1.2 0\n").Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.StartPlaying();
                GameRun.Frames(3.1f);
                var ball = Balls()[0];
                GameMgr.Instance.SpawnPowerup(new Vector3(-4, 0.5f, 10), Powerup.PU_TYPE.ENLARGER);
                var pup = GameRun.Field<List<Powerup>>(GameMgr.Instance, "_powerupPoolList")[0];
                var avatar = GameObject.FindGameObjectWithTag("Female").GetComponentInChildren<SkinnedMeshRenderer>();
                Input.Press(KeyCode.Escape);
                GameRun.Frames(0.04f);
                // Calling Pause(true) again while already paused must not need a second Escape to
                // resume: one press at 430 returns to RUN.
                GameMgr.Instance.Pause(true);
                // Positions are taken after both pause calls, so equality over the next 0.5 s
                // shows nothing moved while paused.
                Vector3 b = ball.transform.position, p = pup.transform.position, x = Player.position;
                GameRun.Frames(0.5f);
                GameRun.Put("paused", GameMgr.Instance._State + " " + (ball.transform.position == b) + " " + (pup.transform.position == p) + " " + (Player.position == x) + " " + avatar.enabled + " " + Cursor.visible);
                Input.Press(KeyCode.Escape);
                GameRun.Frames(0.1f);
                GameRun.Put("resumed", GameMgr.Instance._State + " " + (ball.transform.position == b) + " " + (pup.transform.position == p) + " " + (Player.position == x) + " " + avatar.enabled + " " + Cursor.visible);
            });
            Assert.Equal("PAUSED True True True False True", run.Get<string>("paused"));
            Assert.Equal("RUN False False False True False", run.Get<string>("resumed"));
            Assert.Contains("[show] PauseMenu", run.Out);
            Assert.Contains("[hide] PauseMenu", run.Out);
        }
    }

    /// <summary>
    /// Plays a scripted key sequence: four next presses leave the tips, D shows the sliders, V
    /// shows the version, both sliders are set to 1, and D hides them again.
    /// </summary>
    [Fact]
    public void J10_DebugKeysShowSlidersAndVersionAndSlidersSetSpeeds()
    {
        using (var session = new SessionFolder(keys: "0.5 next\n0.5 next\n0.5 next\n0.5 next\n1 D\n2 V\n3 ballslider 1\n3 capsuleslider 1\n4 D\n").Serve())
        {
            var run = Run(session, () =>
            {
                // At 1.1 s the D press has shown both sliders and made the cursor visible.
                GameRun.Play(1.1f);
                GameRun.Put("shown", UIHelper.Instance.SlidersShown + " " + Cursor.visible);
                GameRun.Frames(3f);
                GameRun.Put("speeds", GameMgr.Instance.BallSpeedValue + " " + Balls()[0].Speed + " " + GameMgr.Instance.PlayerC.Speed + " " + UIHelper.Instance.SlidersShown);
            });
            Assert.Equal("True True", run.Get<string>("shown"));
            // With both sliders at 1, the stored ball speed and the live ball's speed read 12 and
            // the paddle speed 50; J01 shows 8 for a ball slider of 0.5.
            Assert.Equal("12 12 50 False", run.Get<string>("speeds"));
            Assert.Contains("[show] BallSpeedSlider\n[show] PaddleSpeedSlider", run.Out.Replace("\r", ""));
            Assert.Contains("[input] V\n[show] Version", run.Out.Replace("\r", ""));
            Assert.Contains("[text] Version: v.1.2.0 Beta", run.Out);
        }
    }

    /// <summary>
    /// Runs a 2-second session that scores 3 points: 1 for the first hard-brick hit and 2 for the
    /// bonus brick. It then checks that the 3 displaces the lowest stored score of 1 and that the
    /// profile and log are written before the game quits.
    /// </summary>
    [Fact]
    public void J11_SessionEndShowsTheRankingStoresTheProfileAndQuits()
    {
        using (var session = new SessionFolder(profile: "sessionDuration=2\nscore_0=9\nscore_1=7\nscore_2=5\nscore_3=3\nscore_4=1\n").Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.StartPlaying();
                BrickOf(Brick.B_TYPE.HARD).SolveBrickCollision(Balls()[0]);
                BrickOf(Brick.B_TYPE.PUP_BONUS).SolveBrickCollision(Balls()[0]);
                // A falling powerup is spawned before the end, so the later zero count shows it
                // was removed.
                GameMgr.Instance.SpawnPowerup(new Vector3(-4, 0.5f, 14), Powerup.PU_TYPE.ENLARGER);
                GameRun.Frames(2.1f);
                var mgr = GameMgr.Instance;
                // At session end the state is SCORE, no Ball or Powerup objects remain, the
                // sliders are off and the ranking screen is on.
                GameRun.Put("end", mgr._State + " " + Object.FindObjectsOfType<Ball>().Length + " " + Object.FindObjectsOfType<Powerup>().Length + " " + UIHelper.Instance.SlidersShown + " " + mgr.RankScreenEnabled());
                // D does not bring the sliders up on the ranking screen.
                Input.Press(KeyCode.D);
                GameRun.Frames(0.1f);
                GameRun.Put("noSliders", UIHelper.Instance.SlidersShown);
                GameRun.Frames(10f);
                GameRun.Put("quit", Application.HasQuit);
                GameRun.Put("time", Time.time);
            });
            Assert.Equal("SCORE 0 0 False True", run.Get<string>("end"));
            Assert.False(run.Get<bool>("noSliders"));
            Assert.True(run.Get<bool>("quit"));
            // The requested steps after StartPlaying alone add up to 0.1 + 2.1 + 0.1 + 10 = 12.3
            // s, yet Time.time reads about 7.2, so the clock stopped advancing once the
            // application quit.
            Assert.InRange(run.Get<float>("time"), 7.1f, 7.3f);
            Assert.Contains("[text] RankingTitle: High scores", run.Out);
            // The new 3 is shown in cyan, both as the headline score and in its ranking row.
            Assert.Contains("[text] RankingScore: <color=cyan>3</color>", run.Out);
            Assert.Contains("[text] RankingScore2: 5 points", run.Out);
            Assert.Contains("[text] RankingScore3: <color=cyan>3 points</color>", run.Out);
            string profile = session.Read("profile.txt");
            // The new 3 fills score_4, the slider values are written as 00.00, and
            // last_level_played is stored as 0.
            foreach (var line in new[] { "score_0=9", "score_1=7", "score_2=5", "score_3=3", "score_4=3", "ADC_sld_ball=00.00", "ADC_sld_player=00.00", "last_level_played=0" })
                Assert.Contains(line, profile);
            // The exact log sequence ends with PauseLogging and SimulationCompleted after the
            // score and version entries.
            Assert.Equal("ApplyLogSettings 31|StartLogging|RecordDiagnosticIndex score 3|RecordDiagnosticIndex version 120|PauseLogging|SimulationCompleted",
                string.Join("|", File.ReadAllLines(session.File("log.txt"))));
        }
    }

    /// <summary>
    /// Calling the ranking screen's quit handler ends the application at once, and the last log
    /// line is SimulationCompleted.
    /// </summary>
    [Fact]
    public void RankingQuitButtonQuitsAtOnce()
    {
        using (var session = new SessionFolder(profile: "sessionDuration=1\n").Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.1f);
                GameRun.StartPlaying();
                GameRun.Frames(1.1f);
                // FindObjectsOfTypeAll also returns inactive objects, so the handler is reachable
                // without any lookup by name.
                Resources.FindObjectsOfTypeAll<RankingHUD>()[0].applicationQuit();
                GameRun.Put("quit", Application.HasQuit);
            });
            Assert.True(run.Get<bool>("quit"));
            Assert.EndsWith("SimulationCompleted", session.Read("log.txt").Trim());
        }
    }

    /// <summary>
    /// Checks the setup after 0.05 s in a female session: the calibration rotation, the parenting
    /// under SetupLoader, the layers, the IK targets for both characters, and which character and
    /// components are active.
    /// </summary>
    [Fact]
    public void J14_SetupLoaderCalibratesAndWiresTheCharacterToTheBiomechanics()
    {
        using (var session = new SessionFolder(gender: "FEMALE").Serve())
        {
            var run = Run(session, () =>
            {
                GameRun.Play(0.05f);
                var setup = Object.FindObjectOfType<SetupLoader>().transform;
                var dummy = GameObject.Find("BiomechanicsDummy").transform;
                var character = GameObject.Find("RGS_Character");
                var woman = GameObject.Find("RGS_Character/RGS Woman").GetComponent<IKControl>();
                var man = Resources.FindObjectsOfTypeAll<IKControl>().First(ik => ik.name == "RGS Man");
                Vector3 from = new Vector3(0.003f, 0.45f, 0.894f).normalized, to = new Vector3(-0.003f, 0.894f, -0.45f).normalized;
                // The loader's rotation must equal the inverse of the look rotation built from
                // these two normalized vectors.
                GameRun.Put("calibrated", setup.rotation == Quaternion.Inverse(Quaternion.LookRotation(from, to)));
                GameRun.Put("parents", dummy.parent.name + " " + character.transform.parent.name + " " + character.scene.name);
                // Each of the five named objects must be on layer 12.
                GameRun.Put("layers", string.Join(" ", new[] { "Environment", "LeftElbowSafeTrackingBox", "LeftHandSafeTrackingBox", "RighElbowSafeTrackingBox", "RightHandSafeTrackingBox" }.Select(n => GameObject.Find(n).layer)));
                GameRun.Put("targets", string.Join(" ", new[] { man, woman }.Select(ik => ik.IKLeftHand.name + "/" + ik.IKRightElbow.parent.name)) + " " + (woman.shiftIkTracker == dummy) + " " + woman.shiftIkRoot.name);
                GameRun.Put("gender", man.gameObject.activeSelf + " " + woman.gameObject.activeSelf + " " + character.GetComponent<CharacterAPI>().lefttHand.parent.parent.name);
                // The first Falses are the HeightConstraint values of the active H_Anim_Generic
                // objects followed by the BiomechanicsValidation flag. The remaining values are:
                // every DelayedRenderer and its MeshRenderer disabled, no first-person camera, and
                // the dummy's y rotation rounded to whole degrees.
                GameRun.Put("specific", string.Join(" ", Object.FindObjectsOfType<H_Anim_Generic>().Select(g => g.HeightConstraint)) + " " + character.GetComponent<BiomechanicsValidation>().enabled + " " +
                    Object.FindObjectsOfType<DelayedRenderer>().All(d => !d.enabled && !d.GetComponent<MeshRenderer>().enabled) + " " + (GameObject.Find("RGS FP Camera") == null) + " " + System.Math.Round(dummy.eulerAngles.y));
            });
            Assert.True(run.Get<bool>("calibrated"));
            Assert.Equal("SetupLoader SetupLoader Main", run.Get<string>("parents"));
            Assert.Equal("12 12 12 12 12", run.Get<string>("layers"));
            Assert.Equal("IK_LeftHand/BiomechanicsDummy IK_LeftHand/BiomechanicsDummy True Neck", run.Get<string>("targets"));
            Assert.Equal("False True RGS Woman", run.Get<string>("gender"));
            // Five Falses: four HeightConstraint values, then BiomechanicsValidation disabled. The
            // two Trues and the 180 follow.
            Assert.Equal("False False False False False True True 180", run.Get<string>("specific"));
        }
    }
}
