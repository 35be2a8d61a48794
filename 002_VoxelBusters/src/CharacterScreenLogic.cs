/*
 * Keeps the character screen's items refreshed and runs two display sequences around it: a
 * one-time slide and a hide-then-show cycle around purchases. Awake subscribes to the
 * "buy_character" delegate and the static effect-done event. It then starts a coroutine that waits
 * for CharactersController to start, initializes every item under targetScreen and refreshes them
 * one per frame. Start jumps the scroll snap to its last page while the "characters_shown" save
 * key is 0, and the first EnableCallback after that slides back to page 0. A purchase made while
 * the screen is visible hides it until the next effect-done event shows it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class CharacterScreenLogic : ScreenLogic
{
    private CharacterScreenItem[] characterScreenItems;
    private bool getNextCharacterEffect;
    private bool doFullSlide;
    private UnityEngine.UI.Extensions.ScrollSnap scrollSnap;

    protected override void Awake()
    {
        base.Awake();
        // This finds active items only; WaitCharacterScreenItems later replaces the array with
        // every item under targetScreen, inactive ones included.
        characterScreenItems = FindObjectsOfType<CharacterScreenItem>();
        FindObjectOfType<EventDelegateCreator>().GetEventDelegate("buy_character").Register(BuyCharacterCallback);
        // The event is static, so OnDestroy removes this handler to keep a destroyed screen from
        // being called.
        EarnCharacterEffectCreator.CharacterEffectDoneEvent += CharacterEffectDoneCallback;
        StartCoroutine(WaitCharacterScreenItems());
    }

    protected override void Start()
    {
        // The screen is active only for this block, so the scroll snap is active when its page is
        // changed, and it is switched off again before base.Start runs.
        this.targetScreen.gameObject.SetActive(true);
        if (SaveGame.instance.LoadKeyValueInt("characters_shown", 0) == 0) {
            doFullSlide = true;
            scrollSnap = targetScreen.GetComponentsInChildren<UnityEngine.UI.Extensions.ScrollSnap>(true)[0];
            // With 5 pages this shows page 4; WaitBeforeSlide later animates back to page 0.
            scrollSnap.ChangePageImmediate(scrollSnap.pages - 1);
        }
        this.targetScreen.gameObject.SetActive(false);
        base.Start();
    }

    void OnDestroy()
    {
        EarnCharacterEffectCreator.CharacterEffectDoneEvent -= CharacterEffectDoneCallback;
    }

    IEnumerator WaitCharacterScreenItems()
    {
        // Polls once per frame until the controller exists and reports started.
        while (CharactersController.instance == null || !CharactersController.instance.started) {
            yield return null;
        }
        characterScreenItems = targetScreen.GetComponentsInChildren<CharacterScreenItem>(true);
        foreach (CharacterScreenItem item in characterScreenItems) {
            item.Initialize();
        }
        // With refreshAll true the page argument is not used.
        StartCoroutine(DoRefreshItems(0, true));
    }

    void RefreshPageItems(int page, bool refreshAll = false)
    {
        for (int i = 0; i < characterScreenItems.Length; i++) {
            characterScreenItems[i].Refresh();
        }
    }

    // If page given, gets the next 4 items from that page
    IEnumerator DoRefreshItems(int page, bool refreshAll = false)
    {
        // Each item is refreshed on its own frame, spreading the work out.
        if (refreshAll) {
            for (int i = 0; i < characterScreenItems.Length; i++) {
                characterScreenItems[i].Refresh();
                yield return null;
            }
        } else {
            // Page 2 gives startIndex 8 and refreshes items 8 to 11.
            int startIndex = page * 4;
            for (int i = startIndex; i < startIndex + 4; i++) {
                characterScreenItems[i].Refresh();
                yield return null;
            }
        }
    }

    public override void EnableCallback()
    {
        if (!started) return;
        Debug.Log("Show characters screen!");
        RefreshPageItems(0, true);
        if (doFullSlide) {
            // The key is saved before the slide starts, so the slide plays once even if the screen
            // closes mid-animation.
            SaveGame.instance.SetKeyValue("characters_shown", 1);
            doFullSlide = false;
            StartCoroutine(WaitBeforeSlide());
        }
    }

    private IEnumerator WaitBeforeSlide()
    {
        yield return new WaitForSeconds(0.5f);
        float originalLerpSpeed = scrollSnap.lerpSpeed;
        scrollSnap.lerpSpeed = 2;
        scrollSnap.ChangePage(0);
        var startTime = Time.time;
        // The loop ends on reaching page 0 or after 2 seconds, whichever comes first, so lerpSpeed
        // is restored even if page 0 is never reported.
        while (scrollSnap.CurrentPage() != 0 && Time.time - startTime < 2) {
            yield return null;
        }
        scrollSnap.lerpSpeed = originalLerpSpeed;
    }

    public void BuyCharacterCallback()
    {
        // A purchase from this screen sets the flag only while the screen is visible.
        if (!targetScreen.gameObject.activeSelf) return;
        getNextCharacterEffect = true;
        targetScreen.gameObject.SetActive(false);
    }

    public void CharacterEffectDoneCallback()
    {
        // Effect-done events that do not follow such a purchase leave the screen alone.
        if (!getNextCharacterEffect) return;

        this.targetScreen.gameObject.SetActive(true);
        getNextCharacterEffect = false;
    }
}
