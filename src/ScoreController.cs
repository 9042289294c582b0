/*
 * Tracks the running score and the best score, shows both in TextMeshPro labels, and runs the
 * game-over screen. UpdateScore adds to the score and, once the score passes the best, raises the
 * best and marks it as new. GameOver writes a new best to PlayerPrefs, reports the score to gplay,
 * shows the panel and animates the final number. Reset clears the score and hides the panel again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ScoreController : MonoBehaviour
{
    public int currentScore;
    public int highScore;
    TextMeshProUGUI population;
    TextMeshProUGUI record;
    TextMeshProUGUI gameOverPopulation;
    public GameObject gameOver;
    Button gameoverButton;
    GameObject shareFB;
    GooglePlay gplay;
    bool hasHS = false;
    public static Texture2D screenshot;
    void Awake()
    {
        // The labels are found by layout: the second child of the objects tagged Population and
        // Best, and children 2 and 3 of the gameOver panel.
        population = GameObject.FindGameObjectWithTag("Population").transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        record = GameObject.FindGameObjectWithTag("Best").transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        gameOverPopulation = gameOver.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
        shareFB = gameOver.transform.GetChild(3).gameObject;
        // A missing or negative stored value becomes 0.
        highScore = PlayerPrefs.GetInt("hs") > 0 ? PlayerPrefs.GetInt("hs") : 0;
        record.text = highScore.ToString();
        gplay = GetComponent<GooglePlay>();
        gameoverButton = gameOver.GetComponent<Button>();
    }
    public void UpdateScore(int level)
    {
        // Each call adds five points per level, so level 3 adds 15.
        int change = level * 5;
        currentScore += change;
        SetScore();
        if(currentScore > highScore)
        {
            // The flag tells GameOver to persist the best; until then the new best only exists in
            // memory and on the label.
            hasHS = true;
            highScore = currentScore;
            record.text = highScore.ToString();
        }
    }
    public void SetScore()
    {
        population.text = currentScore.ToString();
    }
    void DoAnimationScore()
    {
        // Counts the final score into the game-over label over one second, scrambling with digits
        // only.
        gameOverPopulation.DOText(currentScore.ToString(), 1.0f, true, ScrambleMode.Numerals);
    }
    public void Reset()
    {
        currentScore = 0;
        population.text = currentScore.ToString();
        gameOver.SetActive(false);
        shareFB.SetActive(false);
        
        // The panel's button stays off until GameOver turns it back on through ShowShareLinks.
        gameoverButton.interactable = false;
    }
    public void GameOver()
    {
        if (hasHS)
        {
            hasHS = false;
            // While the flag is set the best has followed the score on every gain, so the current
            // score equals the best here.
            PlayerPrefs.SetInt("hs", currentScore);
            PlayerPrefs.Save();
        }

        gplay.HighScore(currentScore);
        gameOver.SetActive(true);
        ShowShareLinks();
        DoAnimationScore();
    }
    void ShowShareLinks()
    {
        shareFB.SetActive(true);
        gameoverButton.interactable = true;
    }
}
