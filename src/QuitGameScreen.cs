/// <summary>
/// Opening calls ChangeTimeScale(0, 0.2f) to halt play; Cancel restores a time scale of 1, passing
/// 0.8 in gameplay mode and 0.2 otherwise, then closes; QuitGame exits the application.
/// </summary>
public class QuitGameScreen : MenuScreen
{
	public override void Open(bool useAnimation = true, bool setPreviousMenu = true)
	{
		base.Open(useAnimation, setPreviousMenu);
		The.gameLogic.ChangeTimeScale(0, 0.2f);
	}

	public override void Cancel()
	{
		base.Cancel();

		if(The.gameLogic.mode == GameMode.Gameplay)
        {
            The.gameLogic.ChangeTimeScale(1, 0.8f);
        }
        else
        {
            The.gameLogic.ChangeTimeScale(1, 0.2f);
        }

        Close();
    }

    public void QuitGame()
    {
        UnityEngine.Application.Quit();
    }
}
