/*
 * Plays music and sound effects and stores their on/off settings through SaveGame under musicOn
 * and soundsOn. Awake loads the saved flags and inverts them, then calls the toggle methods, so
 * each restores the loaded state and dispatches its toggle event. The music toggle waits until
 * UIController reports uiReady. Effects play as one-shots on a shared source, or on a temporary
 * cloned source when pitched, or with the music lowered while they play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SoundController : MonoBehaviour {

    public static SoundController instance;

    public AudioSource musicSource;
    public AudioSource genericAudioSource;

    public AudioClip originalMusic;

    public bool musicOn = true;
    public bool soundsOn = true;
    public bool awaken { get; private set; }

    EventDelegate musicToggleDelegate;
    EventDelegate soundToggleDelegate;

    bool musicFaded;
    float originalVolume;

    private void Awake() {
        instance = this;

        EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();
        musicToggleDelegate = eventDelegateCreator.GetEventDelegate("music_toggle");
        soundToggleDelegate = eventDelegateCreator.GetEventDelegate("sounds_toggle");

        SaveGame saveGame = FindObjectOfType<SaveGame>();

        if (saveGame.LoadKeyValueInt("musicOn", 1) == 1) {
            musicOn = true;
            musicSource.mute = false;
        }
        else {
            musicOn = false;
            musicSource.mute = true;
        }

        if (saveGame.LoadKeyValueInt("soundsOn", 1) == 1) {
            soundsOn = true;
        }
        else {
            soundsOn = false;
        }

        // They will be toggled in the next lines
        musicOn = !musicOn;
        soundsOn = !soundsOn;

        // ToggleSounds writes through SaveGame.instance rather than the saveGame found above, so
        // that static must already be set.
        ToggleSounds(true);

        // Until this coroutine reaches ToggleMusic, musicOn holds the inverted value, so PlayMusic
        // calls made in between see the opposite setting.
        StartCoroutine(WaitUIStarted());

        awaken = true;
    }

    IEnumerator WaitUIStarted() {
        // The check is polled once per frame.
        while (UIController.instance == null || UIController.instance.uiReady == false) {
            yield return null;
        }

        ToggleMusic(true);
    }

    public void PlaySound(AudioClip audioClip, float pitch = 1, bool fadeMusicOut = false, float volumeScale = 1.0f) {
        if (soundsOn) {
            // Any pitch other than exactly 1 takes the cloned-source path, where fadeMusicOut and
            // volumeScale are not used.
            if (pitch == 1) {
                if (fadeMusicOut) {
                    StartCoroutine(PlayFadedSound(audioClip));
                }
                else {
                    genericAudioSource.PlayOneShot(audioClip, volumeScale);
                }
            }
            else {
                StartCoroutine(PlayPitchedSound(audioClip, pitch));
            }
        }
    }

    IEnumerator PlayFadedSound(AudioClip audioClip) {

        // A fade still running has lowered the music already, so the volume from before it is kept.
        if (!musicFaded) {
            originalVolume = musicSource.volume;
            musicFaded = true;
        }
        // Music drops to 0.1 for 80% of the clip's length; a 2-second clip gets its music volume
        // back after 1.6 seconds.
        musicSource.volume = 0.1f;

        genericAudioSource.PlayOneShot(audioClip);

        yield return new WaitForSeconds(audioClip.length * 0.8f);

        musicSource.volume = originalVolume;
        musicFaded = false;
    }

    IEnumerator PlayPitchedSound(AudioClip audioClip, float pitch) {

        // Cloning the shared source keeps its settings while the pitch change stays off the shared
        // source; the clone's object is destroyed once it stops playing.
        AudioSource tempAudioSource = Instantiate(genericAudioSource);
        tempAudioSource.pitch = pitch;

        tempAudioSource.PlayOneShot(audioClip);

        while (tempAudioSource.isPlaying) {
            yield return null;
        }

        Destroy(tempAudioSource.gameObject);
    }

    public void PlayMusic(AudioClip audioClip) {
        if (musicOn) {
            // Passing false stops the current track without restarting originalMusic, which would
            // otherwise call back into PlayMusic without end.
            StopMusic(false);

            musicSource.clip = audioClip;
            musicSource.Play();
            musicSource.pitch = 1;
        }
    }

    /// <summary>
    /// By default this restarts originalMusic. It does nothing while music is off.
    /// </summary>
    public void StopMusic(bool startOriginalMusic = true) {
        if (musicOn) {
            musicSource.Stop();
            if (startOriginalMusic) {
                PlayMusic(originalMusic);
            }
        }
    }

    /// <summary>
    /// Turning music on restarts originalMusic. Turning it off only mutes the source and leaves the
    /// clip playing silently.
    /// </summary>
    public void ToggleMusic(bool saveState = true) {
        if (musicOn) {
            musicOn = false;

            if (saveState) {
                SaveGame.instance.SetKeyValue("musicOn", 0);
            }
        }
        else {
            musicOn = true;

            if (saveState) {
                SaveGame.instance.SetKeyValue("musicOn", 1);
            }

            PlayMusic(originalMusic);
        }

        musicSource.mute = !musicOn;
        // Listeners on music_toggle are notified after the mute state has been applied.
        musicToggleDelegate.DispatchEvent(false);
    }

    /// <summary>
    /// Only soundsOn changes here, and PlaySound checks that flag before every effect;
    /// sounds_toggle is dispatched either way.
    /// </summary>
    public void ToggleSounds(bool saveState = true) {
        if (soundsOn) {
            soundsOn = false;

            if (saveState) {
                SaveGame.instance.SetKeyValue("soundsOn", 0);
            }
        }
        else {
            soundsOn = true;

            if (saveState) {
                SaveGame.instance.SetKeyValue("soundsOn", 1);
            }
        }

        soundToggleDelegate.DispatchEvent(false);
    }
}
