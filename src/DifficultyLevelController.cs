/*
 * Turns per-round star pick counts into pick ratios, passes them to the IRC_Proxy singleton as
 * performance values, runs a synchronous difficulty computation and shows the resulting modulator
 * values on UI sliders. Start must run before ComputeDifficulty because it selects the DIRECT
 * strategy, sets the target and pushes the three estimators and three modulators that later calls
 * refer to by string. Other code fills PickedStars, NonPickedStars and the per-hand totals between
 * calls, and ComputeDifficulty consumes and zeroes them.
 */
using IIRC.AdaptiveDifficultyComputation;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DifficultyLevelController : MonoBehaviour
{
    public enum hands { RIGHT, LEFT, NONE, BOTH, UNKNOWN };
    public static hands pareticHand = hands.RIGHT;

    [HideInInspector]
    public int PickedStars;

    [HideInInspector]
    public int NonPickedStars;

    [HideInInspector]
    public int TotalPickedStars;

    [HideInInspector]
    public int TotalGeneratedStars;

    [HideInInspector]
    public float TotalPickedStarsLeft;

    [HideInInspector]
    public int TotalPickedStarsRight;

    [HideInInspector]
    public int TotalGeneratedStarsLeft;
    [HideInInspector]
    public int TotalGeneratedStarsRight;

    public GameObject slider_performance;
    public GameObject slider_performance_l;
    public GameObject slider_performance_r;

    public GameObject level;
    public GameObject height_l;
    public GameObject height_r;
    private float low;
    private float height;
    
    public float ADCheightLeft;
    public float ADCheightRight;
    public float ADCheightCenter;

    void Awake()
    {
    }
	// Use this for initialization
	void Start () {
        // Order of setup: strategy and target first, then estimators and modulators with their
        // starting values (0.5 and 0.2), then the pairings that refer to those names, then
        // RecoverADCParams last.
        Singleton<IRC_Proxy>.Instance.SelectADCAlgorithm(IIRC.AdaptiveDifficultyComputation.ADC_Strategies.DIRECT);
        Singleton<IRC_Proxy>.Instance.SetTargetPerformance(0.5f);

        //Pushing performance sensors into ADC Algorithm (PARAM 1: name of performance)
        Singleton<IRC_Proxy>.Instance.PushPerformanceEstimator("pe_pick_ratio", 0.5f);
        Singleton<IRC_Proxy>.Instance.PushPerformanceEstimator("pe_left_pick_ratio", 0.5f);
        Singleton<IRC_Proxy>.Instance.PushPerformanceEstimator("pe_right_pick_ratio", 0.5f);

        Singleton<IRC_Proxy>.Instance.PushDifficultyModulator("level",0.2f);
        Singleton<IRC_Proxy>.Instance.PushDifficultyModulator("height_left",0.2f);
        Singleton<IRC_Proxy>.Instance.PushDifficultyModulator("height_right",0.2f);

        // Pairs each ratio with one modulator: the overall ratio with level, the left ratio with
        // height_left and the right ratio with height_right.
        Singleton<IRC_Proxy>.Instance.pushDirectRelation("pe_pick_ratio", "level");
        Singleton<IRC_Proxy>.Instance.pushDirectRelation("pe_left_pick_ratio", "height_left");
        Singleton<IRC_Proxy>.Instance.pushDirectRelation("pe_right_pick_ratio", "height_right");
        
        Singleton<IRC_Proxy>.Instance.RecoverADCParams();

    }
	/// <summary>
	/// Call once per round after the round counts are filled. The per-hand totals keep accumulating
	/// across calls until one passes updateHeight true, which publishes the per-hand ratios and
	/// then clears those totals.
	/// </summary>
	public void ComputeDifficulty(bool updateHeight)
    {
        int totalStars = PickedStars + NonPickedStars;
        // With nothing counted, the call returns before touching any estimator, slider or total.
        if (totalStars == 0) return;

        // Example: 3 picked and 1 missed give 3 / 4 = 0.75.
        float pickStarsPerformance = (float )PickedStars / (float)totalStars;
        //DEBUG SLIDER
        slider_performance.GetComponent<UnityEngine.UI.Slider>().value = pickStarsPerformance;
        if (updateHeight)
        {
            // A hand with no generated stars reports 0.5, the same starting value its estimator
            // got in Start. Example: 0 generated on the left gives 0.5, and 2 picked of 5 on the
            // right gives 0.4.
            float previousPerformanceL = TotalGeneratedStarsLeft != 0 ? TotalPickedStarsLeft / TotalGeneratedStarsLeft : 0.5f;
            float previousPerformanceR = TotalGeneratedStarsRight != 0 ? (float)TotalPickedStarsRight / (float)TotalGeneratedStarsRight : 0.5f;
            Singleton<IRC_Proxy>.Instance.setPerformanceEstimatorValue("pe_left_pick_ratio", previousPerformanceL);
            Singleton<IRC_Proxy>.Instance.setPerformanceEstimatorValue("pe_right_pick_ratio", previousPerformanceR);

            slider_performance_l.GetComponent<UnityEngine.UI.Slider>().value = previousPerformanceL;
            slider_performance_r.GetComponent<UnityEngine.UI.Slider>().value = previousPerformanceR;

            TotalPickedStarsLeft = 0;
            TotalPickedStarsRight = 0;
            TotalGeneratedStarsLeft = 0;
            TotalGeneratedStarsRight = 0;
        }

        Singleton<IRC_Proxy>.Instance.setPerformanceEstimatorValue("pe_pick_ratio", pickStarsPerformance);

        //When we apply ADC, it modifies the DM value!
        Singleton<IRC_Proxy>.Instance.PerformDifficultyComputationSync();

        //Set DM sliders visualization
        level.GetComponent<UnityEngine.UI.Slider>().value = Singleton<IRC_Proxy>.Instance.getDifficultyModulatorValue("level");
        height_l.GetComponent<UnityEngine.UI.Slider>().value = Singleton<IRC_Proxy>.Instance.getDifficultyModulatorValue("height_left");
        height_r.GetComponent<UnityEngine.UI.Slider>().value = Singleton<IRC_Proxy>.Instance.getDifficultyModulatorValue("height_right");
        
        //Store all generated/picked stars per level. We'll use this values when finish a level
        TotalPickedStars += PickedStars;
        TotalGeneratedStars += totalStars;
       
        //Clean variables to calculate next values
        PickedStars = 0;
        NonPickedStars = 0;

        
    }

    public void updatePerformance()
    {

    }

    /// <summary>
    /// Averages the current values of the listed names, which are looked up as difficulty
    /// modulators. Example: level 0.2 and height_left 0.4 give 0.3. An empty list gives 0f / 0,
    /// which is NaN in float arithmetic.
    /// </summary>
    public float CalculateDifficultyAverage(List<string> peList)
    {
        float totalValue = 0f;
        foreach (string pe in peList)
        {
            totalValue += Singleton<IRC_Proxy>.Instance.getDifficultyModulatorValue(pe);
        }

        return (totalValue / peList.Count);
    }
}
