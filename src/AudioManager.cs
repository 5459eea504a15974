/*
 * Holds the game's AudioSources and plays them on request. Every Play method goes through Play,
 * which checks the audio setting in ConfigManager.Settings on each call, so a muted sound is
 * skipped rather than started. Starting one theme stops the other first. OnAudioEnabled asks
 * SceneController to start the scene's theme again. OnAudioDisabled stops both themes, because
 * turning audio off does not stop sources that are already playing.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    [Header("Themes")]
    public AudioSource MenuTheme;
    public AudioSource GameplayTheme;

    [Header("Sounds")]
    public AudioSource LandingNormal;
    public AudioSource LandingGlue;
    public AudioSource LandingBreak;
    public AudioSource Portal;
    public AudioSource RocketMode;
    public AudioSource UltimateReady;
    public AudioSource UltimateActivation;
    public AudioSource CoinGet;
    public AudioSource Finish;
    public AudioSource Tap;
    public AudioSource ResultCoin;
    public AudioSource BoxProgress;
    public AudioSource BoxGet;
    public AudioSource BoxUnlock;
    public AudioSource BoxOpen;
    public AudioSource TimerTick;

    /// <summary>
    /// Empty; GameManager calls it after the other managers at startup.
    /// </summary>
    public void Init()
    {

    }

    private void Play(AudioSource audioSource)
    {
        // Settings is filled by ConfigManager.Init, which GameManager runs before any sound can
        // play; reading it on every call lets SetAudioEnabled take effect on the next sound.
        var audio = GameManager.Instance.ConfigManager.Settings.Audio;
        if (audio)
        {
            audioSource.Play();
        }
    }

    //Callback when Sound settings was changed
    public void OnAudioEnabled()
    {
        SceneController.Instance.PlayTheme();
    }

    public void OnAudioDisabled()
    {
        MenuTheme.Stop();
        GameplayTheme.Stop();
    }

    /// <summary>
    /// Only Stone, Neutrall and Destroyable landings make a sound here; Glue, Portal and other
    /// types play nothing through this method.
    /// </summary>
    public void PlayLanding(FloorSectorType sectorType)
    {
        switch (sectorType)
        {
            case FloorSectorType.Stone:
            case FloorSectorType.Neutrall:
                PlayLandingNormal();
                break;
            case FloorSectorType.Destroyable:
                PlayLandingBreak();
                break;
        }
    }

    public void PlayMenuTheme()
    {
        // The other theme is stopped even when audio is off, so the themes never overlap.
        GameplayTheme.Stop();
        Play(MenuTheme);
    }

    public void PlayGameplayTheme()
    {
        MenuTheme.Stop();
        Play(GameplayTheme);
    }

    public void PlayLandingNormal()
    {
        Play(LandingNormal);
    }

    public void PlayLandingGlue()
    {
        Play(LandingGlue);
    }

    public void PlayLandingBreak()
    {
        Play(LandingBreak);
    }

    public void PlayPortal()
    {
        Play(Portal);
    }

    public void PlayRocketMode()
    {
        Play(RocketMode);
    }

    public void PlayUltimateReady()
    {
        Play(UltimateReady);
    }

    public void PlayUltimateActivation()
    {
        Play(UltimateActivation);
    }

    public void PlayCoinGet()
    {
        Play(CoinGet);
    }

    public void PlayFinish()
    {
        Play(Finish);
    }

    public void PlayTap()
    {
        Play(Tap);
    }

    public void PlayResultCoin()
    {
        Play(ResultCoin);
    }

    public void PlayBoxProgress()
    {
        Play(BoxProgress);
    }

    public void PlayBoxGet()
    {
        Play(BoxGet);
    }

    public void PlayBoxUnlock()
    {
        Play(BoxUnlock);
    }

    public void PlayBoxOpen()
    {
        Play(BoxOpen);
    }

    public void PlayTimerTick()
    {
        Play(TimerTick);
    }
}
