/*
 * Shown when the game has no connection; Retry reloads the main screen and signs in again.
 */
public class NoInternetConnectionScreen : AbstractScreen
{
    public void Retry()
    {
        GameManager.Instance.TryReconnectToInternet();
    }
}
