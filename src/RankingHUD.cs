/*
 * Shows the current GameMgr score and merges it with the given previous scores into a descending
 * top list. The player's entry is highlighted in cyan, and the labels come from Multilingual.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RankingHUD : MonoBehaviour {

    [SerializeField] Text title;
    [SerializeField] Text[] lastScores;
    [SerializeField] Text scoreNumber;
    [SerializeField] Text btNext;

    public void ShowScoreRanking(string[] scores)
    {
        int score = GameMgr.Instance.Score;

        btNext.text = Multilingual.GetMsg("next");

        title.text = Multilingual.GetMsg("last_scores");

        scoreNumber.text = "<color=cyan>" + score + "</color>";
        // One extra slot holds the current score next to the previous ones.
        int[] sp = new int[scores.Length + 1];

        for (int i = 0; i < scores.Length; i++)
        {
            // Each entry must be an integer string, or int.Parse throws.
            sp[i] = int.Parse(scores[i]);
        }

        sp[sp.Length - 1] = score;

        Array.Sort(sp);
        Array.Reverse(sp);

        // Finds the first index whose value equals the score, so a tie highlights the earlier
        // entry.
        int current = 0;
        for(int i = 0; i < sp.Length; i++)
        {
            if(sp[i] == score)
            {
                current = i;
                break;
            }
        }


        // Drops the lowest value. For example, 50, 40, 30, 20, 10 with a current score of 5 sort
        // to 50, 40, 30, 20, 10, 5, so current is 5 and that row is never highlighted.
        string[] spp = new string[sp.Length - 1];
        for(int i = 0; i < spp.Length; i++)
        {
            spp[i] = sp[i].ToString();
        }
        
        // lastScores must have at least spp.Length elements.
        for(int i = 0; i < spp.Length; i++)
        {
            if(i == current)
            {
                // The += appends, so calling this method again adds to any text already in the
                // field.
                lastScores[i].text += "<color=cyan>" + spp[i] + " " + Multilingual.GetMsg("points") + "</color>\n\n";
            }
            else
            {
                lastScores[i].text += spp[i] + " " + Multilingual.GetMsg("points") + "\n\n";
            }
        }
    }

    public void applicationQuit()
    {
        Application.Quit();
    }
}
