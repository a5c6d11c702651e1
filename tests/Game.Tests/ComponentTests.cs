using System.Collections.Generic;
using System.IO;
using System.Linq;
using Breakout;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
    /// <summary>
    /// xUnit makes a new instance of this class for every test, so this runs before each one and
    /// clears the engine loop and the shared controller-value table left by the previous test.
    /// </summary>
    public ComponentTests()
    {
        EngineLoop.Reset();
        H_Anim_GenericController.GenericControllers.Clear();
    }

    /// <summary>
    /// At the default 0.02 s per frame, 50 frames make one second, so Frames(30) covers 0.6 s and
    /// Frames(25) reaches a 0.5 s timeout.
    /// </summary>
    static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++) EngineLoop.Frame(deltaTime);
    }

    /// <summary>
    /// Creates a root object (no parent) at the given position with the extra component types added
    /// before T, and returns the T component.
    /// </summary>
    static T Make<T>(string name, Vector3 position, params System.Type[] more) where T : Component =>
        Scene.Obj(name, null, position, more.Concat(new[] { typeof(T) }).ToArray()).GetComponent<T>();

    [Fact]
    public void J12_TeleportWallSendsABallToTheTargetReversed()
    {
        var target = new GameObject("target").transform;
        target.position = new Vector3(-9, 0, 0);
        var wall = Make<TeleportWall>("wall", new Vector3(9, 0, 0), typeof(BoxCollider)).Set("_targetTransform", target);
        wall.GetComponent<BoxCollider>().isTrigger = true;
        wall.transform.localScale = new Vector3(1, 1, 10);
        var ball = Make<Ball>("ball", new Vector3(8.7f, 0, 2), typeof(MeshRenderer), typeof(SphereCollider), typeof(Rigidbody));
        ball.tag = "Ball";
        ball.Dir = new Vector3(0.6f, 0, 0.8f);

        // The ball at x 8.7 with the default radius 0.5 spans x 8.2 to 9.2, and the trigger box at
        // x 9 spans 8.5 to 9.5, so they overlap in the first step; the ball carries the Rigidbody
        // a pair needs. The ball is expected at the target's x with z 2 kept, and its direction's
        // x part negated.
        Frames(1);

        Assert.Equal(new Vector3(-9, 0, 2), ball.transform.position);
        Assert.Equal(new Vector3(-0.6f, 0, 0.8f), ball.Dir);
    }

    [Fact]
    public void J13_CameraEasesTowardTheTargetPlusOffset()
    {
        var target = new GameObject("target").transform;
        target.position = new Vector3(4, 0, 0);
        var cam = Make<CameraFollowTarget>("camera", Vector3.zero).Set("_target", target).Set("_step", 5f).Set("_offset", new Vector3(0, 10, -5));

        Frames(1);
        // With _step 5 and 0.02 s frames, one frame covers a tenth of the way from the origin to
        // target plus offset (4, 10, -5), giving (0.4, 1, -0.5). If each frame closes a tenth of
        // the gap, 200 more frames leave about 0.9^200, near 7e-10, of it.
        Assert.Equal(new Vector3(0.4f, 1f, -0.5f), cam.transform.position);
        Frames(200);
        Assert.Equal(new Vector3(4, 10, -5), cam.transform.position);
    }

    static CharacterAPI CharacterPack()
    {
        // Builds the character pack scene and returns the CharacterAPI on the object named
        // RGS_Character.
        Scene.BuildCharacterPack();
        return GameObject.Find("RGS_Character").GetComponent<CharacterAPI>();
    }

    [Fact]
    public void J15_SetGenderActivatesTheAvatarAndRetargetScalesIt()
    {
        var api = CharacterPack();
        // Choosing FEMALE is expected to leave "RGS Woman" findable and "RGS Man" not, and to
        // point the API's left hand reference into the woman's rig.
        api.SetGender(IIRC.Gender.FEMALE);
        Assert.False(GameObject.Find("RGS_Character/RGS Woman") == null);
        Assert.True(GameObject.Find("RGS_Character/RGS Man") == null);
        Assert.Equal("RGS Woman", api.lefttHand.parent.parent.name);
        Assert.Equal("RightElbow", api.rightElbow.tag);

        api.transform.Find("BiomechanicalDummyIKRoot").position = new Vector3(1, 2, 3);
        // A height of 176 * 1.5 is expected to scale the active avatar by 1.5 and put its
        // RetargetingRoot on the IK root position set just before.
        api.RetargetCharacter(176 * 1.5f);
        var avatar = api.transform.Find("RGS Woman");
        Assert.Equal(Vector3.one * 1.5f, avatar.localScale);
        Assert.Equal(new Vector3(1, 2, 3), avatar.Find("RetargetingRoot").position);
    }

    /// <summary>
    /// Sets up the male rig for IK tests: the CharacterAPI is switched off (J17 turns it back on),
    /// four fresh targets fill IKControl's hand and elbow slots, and the Animator on IKControl's
    /// object is returned for reading goals back.
    /// </summary>
    static IKControl Rig(out Animator animator, out Transform[] targets)
    {
        var api = CharacterPack();
        api.SetGender(IIRC.Gender.MALE);
        api.enabled = false;
        var ik = api.GetComponentInChildren<IKControl>();
        targets = new[] { "lh", "rh", "le", "re" }.Select(n => new GameObject(n).transform).ToArray();
        ik.IKLeftHand = targets[0];
        ik.IKRightHand = targets[1];
        ik.IKLeftElbow = targets[2];
        ik.IKRightElbow = targets[3];
        animator = ik.GetComponent<Animator>();
        return ik;
    }

    [Fact]
    public void J16_IKControlSetsGoalsHintsAndCorrectedHandRotation()
    {
        var ik = Rig(out var animator, out var t);
        t[0].position = new Vector3(-0.4f, 1, 0.3f);
        t[2].position = new Vector3(-0.3f, 1.1f, 0);
        Frames(1);

        // After one frame the left hand goal and left elbow hint are expected to equal their
        // targets, the right hand position weight to be 1 and the left hand rotation weight 0.9.
        Assert.Equal(t[0].position, animator.GetIKPosition(AvatarIKGoal.LeftHand));
        Assert.Equal(t[2].position, animator.GetIKHintPosition(AvatarIKHint.LeftElbow));
        Assert.Equal(1f, animator.GetIKPositionWeight(AvatarIKGoal.RightHand));
        Assert.Equal(0.9f, animator.GetIKRotationWeight(AvatarIKGoal.LeftHand));
        var api = ik.transform.parent.GetComponent<CharacterAPI>();
        // hand - 100 * (elbow - hand) lies 100 forearm lengths past the hand along the
        // elbow-to-hand line, so the expected rotation faces from the target toward that point,
        // with the correction angles applied after; it is written onto the target transform
        // itself.
        var look = Quaternion.LookRotation(api.lefttHand.position - 100f * (api.leftElbow.position - api.lefttHand.position) - t[0].position, Vector3.up);
        Assert.Equal(look * Quaternion.Euler(ik.LeftHandRotationCorrection), t[0].rotation);
    }

    [Fact]
    public void IKControlHoldsAHaltedArmShiftsTheTrackerAndZeroesWeightsWhenInactive()
    {
        var ik = Rig(out var animator, out var t);
        Frames(1);
        // The first frame sets the goals from the targets, then the left arm is halted before both
        // targets move.
        ik.haltLeftIK = true;
        Vector3 held = t[0].position;
        t[0].position = new Vector3(5, 5, 5);
        t[1].position = new Vector3(-5, 5, 5);
        Frames(1);
        // The halted left goal keeps the target position from before the move, while the right
        // goal follows its moved target.
        Assert.Equal(held, animator.GetIKPosition(AvatarIKGoal.LeftHand));
        Assert.Equal(t[1].position, animator.GetIKPosition(AvatarIKGoal.RightHand));

        var tracker = new GameObject("tracker").transform;
        var neck = new GameObject("neck").transform;
        neck.SetParent(tracker, false);
        // The neck sits 0.5 above the tracker's origin; after a frame the neck's world position is
        // expected on the IK root.
        neck.localPosition = new Vector3(0, 0.5f, 0);
        ik.shiftIkTracker = tracker;
        ik.shiftIkRoot = neck;
        Frames(1);
        Assert.Equal(ik.transform.parent.Find("BiomechanicalDummyIKRoot").position, neck.position);

        // Switching IK off is expected to zero the right hand's position and rotation weights on
        // the next frame.
        ik.ikActive = false;
        Frames(1);
        Assert.Equal(0f, animator.GetIKPositionWeight(AvatarIKGoal.RightHand));
        Assert.Equal(0f, animator.GetIKRotationWeight(AvatarIKGoal.RightHand));
    }

    [Fact]
    public void J17_LostTrackingHaltsTheArmAndShowsTheWarningAfterTheDelay()
    {
        var ik = Rig(out _, out _);
        var api = ik.transform.parent.GetComponent<CharacterAPI>();
        api.enabled = true;
        var confidence = Make<ReadConfidence>("confidence", Vector3.zero);
        var leftWarning = api.lefttHand.Find("TrackingLostWarning").GetComponent<MeshRenderer>();
        var rightWarning = api.rightHand.Find("TrackingLostWarning").GetComponent<MeshRenderer>();
        Frames(1);
        H_Anim_GenericController.GenericControllers["l_wrist_confidence"] = 1f;
        H_Anim_GenericController.GenericControllers["r_wrist_confidence"] = 1f;
        // With both wrist confidences at 1, fifteen frames leave both arms running and the left
        // warning hidden.
        Frames(15);
        Assert.False(ik.haltLeftIK || ik.haltRightIK);
        Assert.False(leftWarning.enabled);

        H_Anim_GenericController.GenericControllers["l_wrist_confidence"] = 0f;
        // Frames takes an int, so WarningActivationDelay is a frame count here; within it a left
        // confidence of 0 halts the left arm, but the warning only appears during the next 5
        // frames.
        Frames(api.WarningActivationDelay);
        Assert.True(ik.haltLeftIK);
        Assert.False(ik.haltRightIK);
        Assert.False(leftWarning.enabled);
        Frames(5);
        Assert.True(leftWarning.enabled);

        H_Anim_GenericController.GenericControllers["l_wrist_confidence"] = 1f;
        // Restored left confidence releases that arm and hides its warning within 2 frames, while
        // moving RealRightHand to (3, 0, 0) halts the right arm though its confidence stays 1,
        // with its warning still hidden then.
        GameObject.Find("RealRightHand").transform.position = new Vector3(3, 0, 0);
        Frames(2);
        Assert.False(ik.haltLeftIK);
        Assert.False(leftWarning.enabled);
        Assert.True(ik.haltRightIK);
        Assert.False(rightWarning.enabled);
    }

    [Fact]
    public void J18_CompensationGuardShowsAndHidesTheHeadWarning()
    {
        // Set before the guard exists so its first frame reads 0 and hides the renderer.
        H_Anim_GenericController.GenericControllers["compensation_guard"] = 0f;
        var guard = Make<H_Anim_Mapper_CompensationGuard>("HeadTrackingOutOfBounds", Vector3.zero, typeof(MeshRenderer), typeof(DelayedRenderer));
        var renderer = guard.GetComponent<MeshRenderer>();
        Frames(1);
        Assert.False(renderer.enabled);
        H_Anim_GenericController.GenericControllers["compensation_guard"] = 1f;
        Frames(2);
        Assert.True(guard.compensationGuardStatus);
        Assert.True(renderer.enabled);
        H_Anim_GenericController.GenericControllers["compensation_guard"] = 0f;
        Frames(2);
        Assert.False(renderer.enabled);

        var delayed = guard.GetComponent<DelayedRenderer>();
        // After In(0), Out(10) and In(1), the renderer is expected to be enabled 12 frames later,
        // past all three delays.
        delayed.In(0);
        delayed.Out(10);
        delayed.In(1);
        Frames(12);
        Assert.True(renderer.enabled);
    }

    [Fact]
    public void J20_CameraFollowsTheIKRootWithHorizonTilt()
    {
        var root = new GameObject("BiomechanicalDummyIKRoot").transform;
        root.position = new Vector3(1, 1.5f, 0);
        root.rotation = Quaternion.Euler(20, 90, 0);
        var follower = Make<CameraTrackerFollower>("camera", Vector3.zero);
        // The follower is expected to take its pose from the object named
        // BiomechanicalDummyIKRoot: position at posOffset in the root's local space, yaw 90 kept,
        // and the root's pitch 20 replaced by tilt 10 when tiltHorizonAmpunt is 0.
        follower.posOffset = new Vector3(0, 0, 1);
        follower.tilt = 10f;
        follower.tiltHorizonAmpunt = 0f;
        Frames(1);
        Assert.Equal(root.TransformPoint(new Vector3(0, 0, 1)), follower.transform.position);
        Assert.Equal(Quaternion.Euler(10, 90, 0), follower.transform.rotation);
    }

    static List<string> Watch(JointObserverBase observer)
    {
        // Returns a list that gathers the name of each state the observer emits, in order.
        var seen = new List<string>();
        observer.stateChange.AddListener(state => seen.Add(state.ToString()));
        return seen;
    }

    static T Observer<T>() where T : JointObserverBase
    {
        // Init at the origin, target at (1, 0, 0), tracked point at (0, 1, 0) away from both, and
        // a 0.5 s timeout of 25 frames; the one frame runs before Watch subscribes, so its states
        // are not recorded.
        var o = Make<T>("observer", Vector3.zero);
        o.InitCoords = Vector3.zero;
        o.TargetCoords = new Vector3(1, 0, 0);
        o.trackedCoords = new Vector3(0, 1, 0);
        o.timeout = 0.5f;
        Frames(1);
        return o;
    }

    [Fact]
    public void J23_ContinuousObserverGoesFromInitToTargetAndHaltsOnResolve()
    {
        var o = Observer<JointObservedContinuous>();
        var seen = Watch(o);
        o.haltOnResolve = true;
        o.trackedCoords = Vector3.zero;
        // Tracked point on init gives STARTED, halfway at (0.5, 0, 0) gives TRANSITION, on target
        // gives SUCCESS, and with haltOnResolve a jump to (5, 0, 0) adds no state over 3 frames.
        Frames(1);
        o.trackedCoords = new Vector3(0.5f, 0, 0);
        Frames(1);
        o.trackedCoords = new Vector3(1, 0, 0);
        Frames(1);
        o.trackedCoords = new Vector3(5, 0, 0);
        Frames(3);
        Assert.Equal("STARTED TRANSITION SUCCESS", string.Join(" ", seen));
        Assert.True(o.IsSolved());

        // Release is expected to bring the observer back to INACTIVE after a frame.
        o.Release();
        Frames(1);
        Assert.Equal(JointObserverBase.STATES.INACTIVE, o.GetStatus());
    }

    [Fact]
    public void JointObserversFailOnTimeoutOrOnLeavingAndWaitUntilArmed()
    {
        var continuous = Observer<JointObservedContinuous>();
        var seen = Watch(continuous);
        continuous.trackedCoords = Vector3.zero;
        Frames(1);
        continuous.trackedCoords = new Vector3(0.5f, 0, 0);
        // 30 frames halfway is 0.6 s, past the 0.5 s timeout: FAIL, then INACTIVE and ARM, emitted
        // without any Arm call.
        Frames(30);
        Assert.Equal("STARTED TRANSITION FAIL INACTIVE ARM", string.Join(" ", seen));

        var stay = Observer<JointObserverStay>();
        seen = Watch(stay);
        stay.trackedCoords = Vector3.zero;
        // Unarmed, the stay observer emits nothing even with the tracked point on init.
        Frames(3);
        Assert.Empty(seen);
        stay.Arm(true, true);
        Frames(30);
        stay.Arm(true, true);
        Frames(3);
        stay.trackedCoords = new Vector3(0.5f, 0, 0);
        Frames(2);
        // Armed and held on init for 30 frames, past the timeout, it succeeds; armed again,
        // leaving init halfway gives FAIL within 2 frames.
        Assert.Equal("ARM STARTED TRANSITION SUCCESS INACTIVE ARM STARTED TRANSITION FAIL INACTIVE", string.Join(" ", seen));

        var triggered = Observer<JointObserverTriggered>();
        seen = Watch(triggered);
        triggered.Arm(reset: false);
        triggered.trackedCoords = Vector3.zero;
        Frames(2);
        triggered.trackedCoords = new Vector3(0.5f, 0, 0);
        // The triggered observer times out halfway after 30 frames, and after Arm again it
        // succeeds on reaching the target within 2 frames.
        Frames(30);
        triggered.Arm(reset: false);
        triggered.trackedCoords = Vector3.zero;
        Frames(2);
        triggered.trackedCoords = new Vector3(1, 0, 0);
        Frames(2);
        Assert.Equal("ARM STARTED TRANSITION FAIL INACTIVE ARM STARTED TRANSITION SUCCESS", string.Join(" ", seen));
        triggered.Reset();
        // After Reset, a tracked point far from both ends leaves it INACTIVE.
        triggered.trackedCoords = new Vector3(9, 0, 0);
        Frames(2);
        Assert.Equal(JointObserverBase.STATES.INACTIVE, triggered.GetStatus());
    }

    [Fact]
    public void J24_TestJointObserverColoursTheReachThenHold()
    {
        var root = Make<TestJointObserver>("gesture", Vector3.zero);
        Scene.Obj("continuous", root.transform, Vector3.zero, typeof(JointObservedContinuous));
        Scene.Obj("stay", root.transform, Vector3.zero, typeof(JointObserverStay));
        Transform Sphere(string name, Vector3 p)
        {
            var t = Scene.Obj(name, null, p, typeof(MeshRenderer)).transform;
            t.GetComponent<MeshRenderer>().material = new Material(name);
            return t;
        }
        root.init = Sphere("init", Vector3.zero);
        root.end = Sphere("end", new Vector3(1, 0, 0));
        root.tracked = Sphere("hand", new Vector3(0, 1, 0));
        var joc = root.GetComponentInChildren<JointObservedContinuous>();
        var jot = root.GetComponentInChildren<JointObserverStay>();
        // 0.2 s is 10 frames at the default step.
        jot.timeout = 0.2f;
        Color Init() => root.init.GetComponent<Renderer>().material.color;

        Frames(3);
        // Before the hand reaches init, the init sphere is expected blue.
        Assert.Equal(Color.blue, Init());
        root.tracked.position = Vector3.zero;
        Frames(2);
        root.tracked.position = new Vector3(0.5f, 0, 0);
        Frames(2);
        // With the hand halfway, the end sphere is expected blue.
        Assert.Equal(Color.blue, root.end.GetComponent<Renderer>().material.color);
        root.tracked.position = new Vector3(1, 0, 0);
        Frames(4);
        // Once the hand is on the end, init turns white and the stay observer is in TRANSITION.
        Assert.Equal(Color.white, Init());
        Assert.Equal(JointObserverBase.STATES.TRANSITION, jot.GetStatus());
        // Holding for 20 frames (0.4 s) passes the 0.2 s timeout: the stay observer succeeds and
        // "Bien!" appears in the output SessionFolder.Printed captures.
        string printed = SessionFolder.Printed(() => Frames(20));
        Assert.Contains("Bien!", printed);
        Assert.Equal(JointObserverBase.STATES.SUCCESS, jot.GetStatus());
    }

    [Fact]
    public void J25_ParabolicTrajectoryLeapsWithSplashesUnlessHidden()
    {
        var splash = new GameObject("splash");
        var fish = Make<ParabolicTrajectory>("fish", new Vector3(2, 3, 0));
        fish.splash = splash;
        float top = 0f;
        bool pitched = false;
        // Over 150 frames (3 s) this tracks the highest local y and whether pitch ever passed 41
        // degrees; from a start at y 3 the peak is expected between 9 and 15, x stays 2, and a
        // copy named "splash(Clone)" exists, the name Instantiate gives.
        for (int i = 0; i < 150; i++)
        {
            Frames(1);
            top = Mathf.Max(top, fish.transform.localPosition.y);
            pitched |= fish.transform.localEulerAngles.x > 41f;
        }
        Assert.InRange(top, 9f, 15f);
        Assert.True(pitched);
        Assert.Equal(2f, fish.transform.localPosition.x, 3);
        Assert.True(GameObject.Find("splash(Clone)") != null);

        var still = Make<ParabolicTrajectory>("still", new Vector3(1, 2, 3));
        still.splash = splash;
        still.hidden = true;
        // A hidden fish is expected at local y 0 after 60 frames, its x and z kept.
        Frames(60);
        Assert.Equal(new Vector3(1, 0, 3), still.transform.localPosition);
        Assert.True(SystemTime.timeSinceLaunch >= 0 && SystemTime.time > 6e10);
    }

    [Fact]
    public void J26_VibrationsArePacedAndStaleOnesDropped()
    {
        // 0.1 s between vibrations is 5 frames and the 0.25 s limit is 12.5 frames.
        var vib = Make<VibrationManager>("vibration", Vector3.zero).Set("_minTimeBetweenVib", 0.1f).Set("_maxDelayTime", 0.25f);
        var second = Make<VibrationManager>("vibration2", Vector3.zero);
        Frames(1);
        Assert.Same(vib, VibrationManager.Instance);
        // A destroyed second manager compares equal to null through Object's equality operator.
        Assert.True(second == null);
        Assert.False(vib.Init());

        string printed = SessionFolder.Printed(() =>
        {
            vib.SendVibration(true, VibrationManager.VIB_DUR.SHORT);
            vib.SendVibration(false, "8");
            vib.SendVibration(false, VibrationManager.VIB_DUR.VLONG);
            vib.SendVibration(true);
            Frames(14);
            vib.SendVibration(true);
            Frames(20);
        });
        // Of the five requests over 34 frames, four are expected to reach the stream write and
        // print its failure line, with no exception printed.
        Assert.Equal(4, printed.Split('\n').Count(l => l.Contains("Coulnd't write on Stream!")));
        Assert.DoesNotContain("[exception]", printed);
        vib.CloseStream();
    }

    [Fact]
    public void J27_AudioPoolPlaysOnAFreeSource()
    {
        var pool = Make<AudioPool>("pool", Vector3.zero);
        pool.gameObject.AddComponent<AudioSource>();
        // 44100 samples at 44100 Hz gives each clip a length of 1 s.
        pool.pool = new[] { "a", "b", "c" }.Select(n => AudioClip.Create(n, 44100, 1, 44100, false)).ToArray();
        Frames(1);
        // After the first frame there are expected to be at least two sources, as sources[1] is
        // read.
        var sources = pool.GetComponents<AudioSource>();
        pool.SelectDefault(5);
        pool.Play();
        pool.Play(0);
        pool.Play(1);
        // SelectDefault(5) and Play() end on "c" in the first source, and Play(0) on that busy
        // source goes to the second.
        Assert.Equal("c", sources[0].clip.name);
        Assert.Equal("a", sources[1].clip.name);
        Assert.True(sources.All(s => s.isPlaying));
        // 60 frames is 1.2 s, past the 1 s clip, so the first source is free again for Play(-7),
        // which gives "a".
        Frames(60);
        pool.Play(-7);
        Assert.Equal("a", sources[0].clip.name);
    }

    [Fact]
    public void J28_ActiveSideArrowBlinks()
    {
        var left = Make<HCI_Arrow>("left", Vector3.zero, typeof(RectTransform), typeof(Image));
        left.isLeft = true;
        var right = Make<HCI_Arrow>("right", Vector3.zero, typeof(RectTransform), typeof(Image));
        HCI_Arrow.activeLeft = true;
        HCI_Arrow.activeRight = false;
        var seen = new List<bool>();
        // Over 60 frames (1.2 s) the left image's enabled flag is expected to flip exactly three
        // times while the right stays off; activeLeft and activeRight are static, shared by every
        // arrow.
        for (int i = 0; i < 60; i++)
        {
            Frames(1);
            seen.Add(left.GetComponent<Image>().enabled);
            Assert.False(right.GetComponent<Image>().enabled);
        }
        Assert.Equal(3, seen.Zip(seen.Skip(1), (a, b) => a != b).Count(c => c));
    }

    [Fact]
    public void J29_WarningBlinksGenderedTextures()
    {
        var warning = Make<Warning>("warning", Vector3.zero, typeof(MeshRenderer));
        warning.GetComponent<MeshRenderer>().material = new Material("warning");
        warning.man_up = new Texture2D(1, 1) { name = "man up" };
        warning.man_down = new Texture2D(1, 1) { name = "man down" };
        warning.woman_up = new Texture2D(1, 1) { name = "woman up" };
        warning.woman_down = new Texture2D(1, 1) { name = "woman down" };
        // Picks the first seed from 0 to 99 whose first Random.value is at most 0.5 and seeds with
        // it again, so the next draw is that value; the warning is then expected to pick the woman
        // textures.
        Random.InitState(Enumerable.Range(0, 100).First(s => { Random.InitState(s); return Random.value <= 0.5f; }));
        Frames(1);
        Assert.False(warning.GetComponent<Renderer>().enabled);
        warning.isActive = true;
        var textures = new List<string>();
        for (int i = 0; i < 130; i++)
        {
            Frames(1);
            textures.Add(warning.GetComponent<Renderer>().material.mainTexture?.name);
        }
        Assert.True(warning.GetComponent<Renderer>().enabled);
        // Runs of equal names are collapsed: over 130 frames the texture goes from none to woman
        // up, woman down and woman up again.
        Assert.Equal(new[] { null, "woman up", "woman down", "woman up" }, textures.Where((t, i) => i == 0 || textures[i - 1] != t));
    }

    [Fact]
    public void J30_CloneFilterAndInspectorFollowTheirJoint()
    {
        var joint = new GameObject("joint");
        joint.transform.position = new Vector3(1, 2, 3);
        joint.transform.rotation = Quaternion.Euler(0, 45, 0);
        var clone = Make<JointClone>("clone", Vector3.zero);
        clone.JointToClone = joint;
        clone.cloneOrientation = true;
        clone.positionOffset = Vector3.up;
        clone.rotationOffset = Quaternion.Euler(0, 45, 0);
        var plain = Make<JointClone>("plain", Vector3.zero);
        plain.JointToClone = joint;
        plain.cloneOrientation = true;
        var filter = Make<Filter>("filter", Vector3.zero);
        filter.noisyTarget = joint;
        var raw = Make<Filter>("raw", Vector3.zero);
        raw.noisyTarget = joint;
        raw.FilterActive = false;
        var inspector = Make<WorldTransformInspector>("inspector", new Vector3(7, 8, 9));

        Frames(1);
        // Position is the joint's (1, 2, 3) plus the up offset, (1, 3, 3); yaw is the joint's 45
        // plus the 45 offset, 90.
        Assert.Equal(new Vector3(1, 3, 3), clone.transform.position);
        Assert.Equal(Quaternion.Euler(0, 90, 0), clone.transform.rotation);
        Assert.Equal(joint.transform.rotation, plain.transform.rotation);
        Assert.Equal(joint.transform.position, raw.transform.position);
        // The filtered copy lies partway to x 1 after one frame and within 0.01 of it after 400
        // more, while the unfiltered one copies the joint exactly.
        Assert.InRange(filter.transform.position.x, 0.001f, 0.9f);
        Assert.Equal(new Vector3(7, 8, 9), inspector.WorldTransform);
        Frames(400);
        Assert.Equal(1f, filter.transform.position.x, 2);
    }

    public class Listener : MonoBehaviourEventListener
    {
        /// <summary>
        /// Each event is stored as receiver name, sender name and signature joined by colons, in a
        /// list shared by all instances.
        /// </summary>
        public static List<string> heard = new List<string>();
        protected override void onEventReceived(string sender_name, string signature) => heard.Add(name + ":" + sender_name + ":" + signature);
    }

    public class Sender : MonoBehaviourEventSender
    {
        public void Send(string signature) => Trigger(signature);
    }

    [Fact]
    public void J35_SenderBroadcastsToRegisteredListenersNewestFirst()
    {
        var first = Make<Listener>("first", Vector3.zero);
        var second = Make<Listener>("second", Vector3.zero);
        MonoBehaviourEventListener.CustomEvent.AddListener(first);
        MonoBehaviourEventListener.CustomEvent.AddListener(Make<Sender>("not a listener", Vector3.zero));
        MonoBehaviourEventListener.CustomEvent.AddListener(second);
        var button = Make<Sender>("button", Vector3.zero);
        // The sender added between the two listeners is expected to add nothing, and the listeners
        // hear in newest-first order.
        button.Send("pressed");
        Assert.Equal(new[] { "second:button:pressed", "first:button:pressed" }, Listener.heard);

        // After the destroy and a frame the first listener hears nothing, so 3 entries remain: two
        // from the first send and one from this.
        Object.Destroy(first.gameObject);
        Frames(1);
        button.Send("again");
        Assert.Equal("second:button:again", Listener.heard.Last());
        Assert.Equal(3, Listener.heard.Count);
    }

    public class Lazy : MonoSingleton<Lazy> { }
    public class Placed : MonoSingleton<Placed> { }

    [Fact]
    public void J38_MonoSingletonFindsCreatesAndStaysGoneAfterDestroy()
    {
        // Placed already exists, so Instance returns it; Lazy has none, so Instance creates an
        // object named "Lazy" and then keeps returning it.
        var placed = Make<Placed>("placed", Vector3.zero);
        Assert.Same(placed, Placed.Instance);
        Lazy lazy = Lazy.Instance;
        Assert.Equal("Lazy", lazy.gameObject.name);
        Assert.Same(lazy, Lazy.Instance);
        Assert.True(lazy.IsLive());
        Frames(1);
        Object.Destroy(lazy.gameObject);
        Frames(1);
        // After destroy and a frame, Instance is null rather than a new object, and IsLive reports
        // false.
        Assert.Null(Lazy.Instance);
        Assert.False(lazy.IsLive());
    }
}
