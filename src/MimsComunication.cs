/*
 * Reads up to five saved scores and a player height from custom profile parameters on the
 * IRC_Proxy singleton, and writes back a ranked top five that includes the score from
 * GameMgr.Instance. GetPreviousScores fills the shared sp cache, and StoreScores reads that cache,
 * so it should be called first. Otherwise the null entries convert to 0.
 */
using System;
using UnityEngine;

public class MimsComunication
{
    /// <summary>
    /// The five score strings shared between GetPreviousScores and StoreScores. GetPreviousScores
    /// returns this same array instance, not a copy.
    /// </summary>
    string[] sp = new string[5]; 

	public MimsComunication()
	{
	}
    public string[] GetPreviousScores()
    {
        sp[0] = Singleton<IRC_Proxy>.Instance.GetCustomProfileParameter("score_0");
        // A missing or empty parameter becomes "0", so the later numeric parsing gets a value.
        if(sp[0] == null || sp[0].Equals(string.Empty))
        {
            sp[0] = "0";
        }

        sp[1] = Singleton<IRC_Proxy>.Instance.GetCustomProfileParameter("score_1");
        if (sp[1] == null || sp[1].Equals(string.Empty))
        {
            sp[1] = "0";
        }


        sp[2] = Singleton<IRC_Proxy>.Instance.GetCustomProfileParameter("score_2");
        if (sp[2] == null || sp[2].Equals(string.Empty))
        {
            sp[2] = "0";
        }


        sp[3] = Singleton<IRC_Proxy>.Instance.GetCustomProfileParameter("score_3");
        if (sp[3] == null || sp[3].Equals(string.Empty))
        {
            sp[3] = "0";
        }


        sp[4] = Singleton<IRC_Proxy>.Instance.GetCustomProfileParameter("score_4");
        if (sp[4] == null || sp[4].Equals(string.Empty))
        {
            sp[4] = "0";
        }

        return sp;
    }

    public int GetPlayerHeight()
    {
        string ph = Singleton<IRC_Proxy>.Instance.GetCustomProfileParameter("player_height");
        if(ph == null || ph.Equals(string.Empty))
        {
            ph = "175";
        }
        // The default "175" applies only to null or empty values. Any other non-integer text makes
        // int.Parse throw.
        return int.Parse(ph);
    }

    public void StoreScores()
    {
        // Six slots hold the five cached scores plus the current score. For example, previous
        // scores 50, 40, 30, 20, 10 with a current score of 35 sort descending to 50, 40, 35, 30,
        // 20, 10, and only indices 0 to 4 are stored.
        float[] _sp = new float[6];
        for(int i = 0; i < sp.Length; i++)
        {
            _sp[i] = Parse(sp[i]);
        }
        _sp[5] = Parse(GameMgr.Instance.Score);

        Array.Sort(_sp);
        Array.Reverse(_sp);

        Singleton<IRC_Proxy>.Instance.StoreCustomProfileParameter("score_0", _sp[0].ToString());
        Singleton<IRC_Proxy>.Instance.StoreCustomProfileParameter("score_1", _sp[1].ToString());
        Singleton<IRC_Proxy>.Instance.StoreCustomProfileParameter("score_2", _sp[2].ToString());
        Singleton<IRC_Proxy>.Instance.StoreCustomProfileParameter("score_3", _sp[3].ToString());
        Singleton<IRC_Proxy>.Instance.StoreCustomProfileParameter("score_4", _sp[4].ToString());
    }

    /// <summary>
    /// Any string that Convert.ToSingle rejects counts as 0 instead of throwing.
    /// </summary>
    private float Parse(string param)
    {
        try
        {
            return Convert.ToSingle(param);
        }
        catch
        {
            return 0;
        }
    }

    private float Parse(int param)
    {
        try
        {
            return Convert.ToSingle(param);
        }
        catch
        {
            return 0;
        }
    }
}
