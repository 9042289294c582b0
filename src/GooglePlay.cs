/*
 * Posts a score to the leaderboard named by leaderboardId through Social.ReportScore, then logs
 * whether the post succeeded.
 */
using UnityEngine;

// Reports scores to the Google Play leaderboard.
public class GooglePlay : MonoBehaviour
{
    [SerializeField]
    string leaderboardId = "leaderboard_best";

    public void HighScore(int score)
    {
        Social.ReportScore(score, leaderboardId, success =>
        {
            Debug.Log(success ? "Score " + score + " posted" : "Score post failed");
        });
    }
}
