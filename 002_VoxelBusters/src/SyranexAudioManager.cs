using UnityEngine;


public class SyranexAudioManager : MonoBehaviour {
    /// <summary>
    /// Instance of the Audio manager
    /// </summary>
    public static SyranexAudioManager Instance;

    public delegate void SyranexPlaySoundHandler(string sound);

    /// <summary>
    /// Event handler for the sound events
    /// </summary>
    public event SyranexPlaySoundHandler PlaySoundEvent;

    /// <summary>
    /// Static and shared by every scene, so whichever panel sets it last decides its value.
    /// </summary>
    public static bool IN_UI = true;
    /// <summary>
    /// References to the AudioSource objects containing the sounds
    /// </summary>
    private AudioSource _buttonClickSound;
    private AudioSource _answerRightSound;
    private AudioSource _answerWrongSound;
    private AudioSource _subquestionSound;
    private AudioSource _coinCollectSound;
    private AudioSource _highscoreWinSound;
    public static bool PlayMusic = true;

    #region Audio management



    /// <summary>
    /// Only the first manager becomes Instance. Later copies stay active but are never reached
    /// through Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    // Use this for initialization
    void Start () {
        // Each source is looked up by child name. If a child is missing, the chained GetComponent
        // throws, and every later source stays null.
        _buttonClickSound = transform.FindChild("ButtonClick").GetComponent<AudioSource>();
        _answerRightSound = transform.FindChild("AnswerRight").GetComponent<AudioSource>();
        _answerWrongSound = transform.FindChild("AnswerWrong").GetComponent<AudioSource>();
        _subquestionSound = transform.FindChild("Subquestion").GetComponent<AudioSource>();
        _coinCollectSound = transform.FindChild("CoinCollect").GetComponent<AudioSource>();
        _highscoreWinSound = transform.FindChild("HighscoreWin").GetComponent<AudioSource>();
    }

    /// <summary>
    /// Play the audio with the given string
    /// Possible audio:
    /// buttonclick, answer_right, answer_wrong, subquestion, coin_collect, highscore_win
    /// </summary>
    /// <param name="sound">Sound string from list above</param>
    public void Play(string sound)
    {
        // Send out the sound event
        if (PlaySoundEvent != null)
        {
            PlaySoundEvent(sound);
        }

        // Play a sound
        switch (sound)
        {
            // Case names are exact and case-sensitive. An unknown name plays nothing.
            case "buttonclick":
                _buttonClickSound.Play();
                break;
            case "answer_right":
                _answerRightSound.Play();
                break;
            case "answer_wrong":
                _answerWrongSound.Play();
                break;
            case "subquestion":
                _subquestionSound.Play();
                break;
            case "coin_collect":
                _coinCollectSound.Play();
                break;
            case "highscore_win":
                _highscoreWinSound.Play();
                break;
        }
    }

    #endregion
}
