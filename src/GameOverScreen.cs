/*
 * Game-over menu that writes the current level into every level label. When the level was lost it
 * shows the lose header, the replay button and the percentage reached. Its buttons go to the next
 * level after a win and restart the game otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverScreen : MenuScreen
{
    internal GameOverType type;

    [Header("GameOver")]
    public RectTransform winHeader;
    public RectTransform loseHeader;
	public Text[] levelTexts;
    public Text levelPercText;
    public Button replayButton, continueButton;

    public override void Open(bool useAnimation = true, bool setPreviousMenu = true)
    {
        base.Open(useAnimation, setPreviousMenu);

        // Everything is hidden first so only the elements for the current outcome are shown; the
        // win branch turns none of them back on.
        winHeader.gameObject.SetActive(false);
        loseHeader.gameObject.SetActive(false);
        replayButton.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);

        if (type == GameOverType.Win)
        {
        }
        else
        {
            replayButton.gameObject.SetActive(true);
            loseHeader.gameObject.SetActive(true);
            // levelProgress is scaled to a whole percent, e.g. 0.456 gives 45.6, which format F0
            // prints as "46%".
            levelPercText.text = (The.gameLogic.levelProgress * 100).ToString("F0") + "%";
        }

        foreach (Text t in levelTexts)
        {
            t.text = "LEVEL " + Var.currentLevel;
        }
    }

    public void MainButton()
    {
        The.gameUI.ClickFeedback();

        if (type == GameOverType.Win)
        {
            The.gameLogic.GotoNextLevel(0.5f);
        }
        else
        {
            The.gameLogic.RestartGame();
        }

    }

	public void HomeButton()
	{
		The.gameUI.ClickFeedback();

        The.gameLogic.RestartGame();
    }
}
