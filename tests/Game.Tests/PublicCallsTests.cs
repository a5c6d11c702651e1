/*
 * Checks the FSM, the Kalman position filters, the Matrix type, CSV splitting, language lookup,
 * the SafeInvoke extensions, the clamped Normalized value and transform snapshots, each test
 * building its own objects. The assembly attribute makes xUnit run every test class in the
 * assembly one after another. The shared proxy singleton, engine loop and Console redirection used
 * by the other test classes depend on that.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PublicCallsTests
{
    /// <summary>
    /// Builds states Idle, Run and Done with a trigger input "go" and a switch input "hold". Given
    /// a list, it logs each change as from-input-to and each reset as "reset" plus the starting
    /// state.
    /// </summary>
    static FSM NewMachine(List<string> moves)
    {
        var fsm = ScriptableObject.CreateInstance<FSM>();
        fsm.pushState("Idle");
        fsm.pushState("Run");
        fsm.pushState("Done");
        fsm.pushInput("go", FSM.INPUT_TYPE.TRIGGER);
        fsm.pushInput("hold", FSM.INPUT_TYPE.SWITCH);
        if (moves == null) return fsm;
        fsm.changed += a => moves.Add(a.stateFrom + "-" + a.input + "-" + a.stateTo);
        fsm.reset += a => moves.Add("reset " + a.stateFrom);
        return fsm;
    }

    [Fact]
    public void J31_FsmMovesOnInputsAndDefaults()
    {
        var moves = new List<string>();
        var fsm = NewMachine(moves);
        fsm.pushTransition("Idle", "Run", "go");
        fsm.pushDefaultTransition("Run", "Done");

        fsm.Activate_Input("go");
        fsm.Evaluate();
        // Before Start the machine has no current state, so Evaluate moves nothing even with go
        // active.
        Assert.Null(fsm.getCurrentStateLabel());

        // Start resets to Idle, the first state pushed. The go activated before Start is still
        // pending and is used by the first Evaluate.
        fsm.Start();
        // Worked: the first Evaluate moves Idle to Run on go. The second takes the default
        // transition to Done, logged with input FSM_DEFAULT. The third finds nothing leaving Done.
        fsm.Evaluate();
        fsm.Evaluate();
        fsm.Evaluate();
        Assert.Equal("Done", fsm.getCurrentStateLabel());
        Assert.Equal(new[] { "reset Idle", "Idle-go-Run", "Run-FSM_DEFAULT-Done" }, moves);

        // Without listeners, the machine must still move. The first Evaluate consumes the trigger,
        // so the second does not take Run back to Idle.
        var unwatched = NewMachine(null);
        unwatched.pushTransition("Idle", "Run", "go");
        unwatched.pushTransition("Run", "Idle", "go");
        unwatched.Start();
        unwatched.Activate_Input("go");
        unwatched.Evaluate();
        unwatched.Evaluate();
        Assert.Equal("Run", unwatched.getCurrentStateLabel());
    }

    [Fact]
    public void FsmTriggerIsConsumedSwitchStaysAndInvertedFiresWhileInactive()
    {
        var moves = new List<string>();
        var fsm = NewMachine(moves);
        fsm.pushTransition("Idle", "Run", "go");
        fsm.pushTransition("Run", "Idle", "go");
        // The inverse transition leaves Done for Idle while hold is inactive, so staying in Done
        // needs hold kept on.
        fsm.pushTransitionInv("Done", "Idle", "hold");
        fsm.pushTransition("Run", "Done", "hold");
        fsm.Start();

        fsm.Activate_Input("go");
        fsm.Evaluate();
        fsm.Evaluate();
        Assert.Equal("Run", fsm.getCurrentStateLabel());

        fsm.Activate_Input("hold");
        // hold is a switch and stays active over both calls: Run goes to Done, and the inverse
        // transition stays idle.
        fsm.Evaluate();
        fsm.Evaluate();
        Assert.Equal("Done", fsm.getCurrentStateLabel());

        fsm.Deactivate_Input("hold");
        // Once hold is off, the inverse transition fires and is logged under its input name.
        fsm.Evaluate();
        Assert.Equal("Idle", fsm.getCurrentStateLabel());
        Assert.Equal("Done-hold-Idle", moves[moves.Count - 1]);
    }

    [Fact]
    public void J32_KalmanFiltersSettleOnTheMeasuredPosition()
    {
        var one = new KalmanFilter_1DPosition { positionVariance = 0.01, velocityVariance = 0.01, positionMeasurementVariance = 0.1, velocityMeasurementVariance = 0.1 };
        var three = new KalmanFilter_3DPosition { positionVariance = 0.01, velocityVariance = 0.01, positionMeasurementVariance = 0.1, velocityMeasurementVariance = 0.1 };
        float x = 0f;
        Vector3 p = Vector3.zero;
        for (int i = 0; i < 60; i++)
        {
            x = one.Filter(2f);
            p = three.Filter(new Vector3(1f, -2f, 3f), Vector3.zero);
        }
        // Sixty equal measurements bring the 1D output to 2 within two decimals.
        Assert.Equal(2f, x, 2);
        Assert.Equal(new Vector3(1f, -2f, 3f), p);

        foreach (double friction in new[] { 0d, 1d })
        {
            // A measurement variance of 1e-6 makes each output stay within 0.01 of the ramp from
            // the first step, with friction_model 0 and with 1.
            var ramp = new KalmanFilter_1DPosition { positionVariance = 0.01, velocityVariance = 0.01, positionMeasurementVariance = 1e-6, velocityMeasurementVariance = 1e-6, friction_model = friction };
            var ramp3 = new KalmanFilter_3DPosition { positionVariance = 0.01, velocityVariance = 0.01, positionMeasurementVariance = 1e-6, velocityMeasurementVariance = 1e-6, friction_model = friction };
            for (int i = 0; i <= 40; i++)
            {
                float t = i * 0.1f;
                x = ramp.Filter(t);
                // t grows by 0.1 per call, so the position changes by (0.1, -0.05, 0.02) each
                // call, the value passed as the second argument.
                p = ramp3.Filter(new Vector3(t, -t / 2, t / 5), new Vector3(0.1f, -0.05f, 0.02f));
                Assert.InRange(x, t - 0.01f, t + 0.01f);
                Assert.InRange((p - new Vector3(t, -t / 2, t / 5)).magnitude, 0f, 0.01f);
            }
        }
    }

    [Fact]
    public void MatrixInverseTransposeAndBounds()
    {
        var m = new Matrix(new double[,] { { 2, 0, 1 }, { 1, 3, 0 }, { 0, 1, 4 } });
        // Worked: 2·(3·4 − 0·1) − 0 + 1·(1·1 − 3·0) = 24 + 1 = 25.
        Assert.Equal(25d, m.Determinant(), 6);
        // ToString prints each row in parentheses with two decimals, so the small rounding errors
        // in the product do not show.
        Assert.Equal("(1.00,0.00,0.00)(0.00,1.00,0.00)(0.00,0.00,1.00)", (m * m.Inverse()).ToString());
        Assert.Equal("(1.00,0.50)(0.00,2.00)", (new Matrix(new double[,] { { 1, 0 }, { 0.5, 2 } })).GetTranspose().ToString());
        // Worked: new Matrix(2) acts as the 2×2 identity, so 2·[[2,0],[1,2]] = [[4,0],[2,4]], plus
        // the identity, gives [[5,0],[2,5]].
        Assert.Equal("(5.00,0.00)(2.00,5.00)", (new Matrix(new double[,] { { 2, 0 }, { 1, 2 } }) * 2d + new Matrix(2)).ToString());
        // Out-of-range reads give NaN, while out-of-range writes, mismatched multiplication and
        // inverting a non-square matrix throw a plain Exception.
        Assert.True(double.IsNaN(m.Get(3, 0)));
        Assert.Throws<Exception>(() => m.Set(0, 3, 1));
        Assert.Throws<Exception>(() => new Matrix(2, 3) * new Matrix(2, 3));
        Assert.Throws<Exception>(() => new Matrix(2, 3).Inverse());
    }

    [Fact]
    public void J33_CsvGridSplitsQuotedAndEmptyFields()
    {
        // The grid is indexed [column, row], so "a, b" is column 0 of row 1. Inside quotes a
        // doubled quote reads as one and a comma stays in the field, and the one-field row "short"
        // leaves column 1 null.
        var grid = CSVReader.SplitCsvGrid("key,en\n\"a, b\",\"say \"\"hi\"\"\"\nshort");
        Assert.Equal("key", grid[0, 0]);
        Assert.Equal("a, b", grid[0, 1]);
        Assert.Equal("say \"hi\"", grid[1, 1]);
        Assert.Equal("short", grid[0, 2]);
        Assert.Null(grid[1, 2]);
        Assert.Equal(new[] { "x", "", "z" }, CSVReader.SplitCsvLine("x,,z"));
    }

    [Fact]
    public void J34_MultilingualAnswersInTheChosenLanguage()
    {
        // After one Fill, setting current_dict alone switches language. For fr-FR the English text
        // of last_scores is expected, and "next" in nl-NL answers "Unknown Key".
        Multilingual.Fill("es-ES");
        Assert.Equal("puntos", Multilingual.GetMsg("points"));
        Multilingual.current_dict = "pt-PT";
        Assert.Equal("Próximo", Multilingual.GetMsg("next"));
        Multilingual.current_dict = "fr-FR";
        Assert.Equal("High scores", Multilingual.GetMsg("last_scores"));
        Multilingual.current_dict = "nl-NL";
        Assert.Equal("punten", Multilingual.GetMsg("points"));
        Assert.Equal("Unknown Key", Multilingual.GetMsg("next"));
    }

    [Fact]
    public void J36_SafeInvokeSkipsNullAndPassesArguments()
    {
        Action none = null;
        Action<int> noneOne = null;
        // Null delegates with zero or one argument are skipped without throwing.
        none.SafeInvoke();
        noneOne.SafeInvoke(1);
        string seen = "";
        // Arguments arrive in order: the three calls add "x2", then "y", then "z".
        Action<string, int> two = (a, b) => seen = a + b;
        two.SafeInvoke("x", 2);
        Action<string> one = a => seen += a;
        one.SafeInvoke("y");
        Action zero = () => seen += "z";
        zero.SafeInvoke();
        Assert.Equal("x2yz", seen);
    }

    [Fact]
    public void J37_NormalizedClampsEveryWrite()
    {
        var n = ScriptableObject.CreateInstance<Normalized>();
        // A new instance starts at 0, and each write is clamped to 0..1, so 1.5 reads as 1 and
        // -0.2 as 0.
        Assert.Equal(0f, n.value);
        n.value = 1.5f;
        Assert.Equal(1f, n.value);
        n.value = -0.2f;
        Assert.Equal(0f, n.value);
        n.value = 0.25f;
        Assert.Equal(0.25f, n.value);
    }

    [Fact]
    public void J39_TransformCloneIsASnapshotOfTheWorldAndLocalPose()
    {
        var parent = new GameObject("parent").transform;
        parent.position = new Vector3(1, 2, 3);
        parent.rotation = Quaternion.Euler(0, 90, 0);
        var child = new GameObject("child").transform;
        child.SetParent(parent, false);
        child.localPosition = new Vector3(0, 0, 1);
        child.localScale = new Vector3(2, 2, 2);

        // Worked: the parent's 90° turn about Y maps local (0,0,1) to (1,0,0), and (1,2,3) +
        // (1,0,0) = (2,2,3). The child's own scale does not move it.
        TransformData data = child.Clone();
        // Moving the child after Clone leaves the data unchanged, while parent is the same
        // reference.
        child.localPosition = Vector3.zero;

        Assert.Equal(new Vector3(2, 2, 3), data.position);
        Assert.Equal(new Vector3(0, 0, 1), data.localPosition);
        Assert.Equal(Quaternion.Euler(0, 90, 0), data.rotation);
        Assert.Equal(Quaternion.identity, data.localRotation);
        Assert.Equal(new Vector3(2, 2, 2), data.localScale);
        Assert.Same(parent, data.parent);
    }
}
