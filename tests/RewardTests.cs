/*
 * Drives the game through the host's scene with text commands and reads its state back through
 * Show's text dump, polling with Until wherever the game needs frames to catch up. NewPlayer puts
 * each scene test in the same starting state. AnswerUntil and Answer play question rounds by
 * reading SyranexQuestions' private fields to find the right button. Every test starts a fresh
 * scene, but several also rely on PlayerPrefs outliving a Scene.Start: reward progress,
 * correct-answer counts and the signed-up account. The last two tests call the reward system and
 * statistics panel directly, to pin down the arithmetic behind the scene tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Host;
using Syranex.Core.Entities.Questions;
using Syranex.Core.Entities.Statistic;
using Syranex.LearningAPI.BusinessLogicLayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// L6 reward rounds, L7 the learning shop, L8 the parent reports and L9 the example scene, through the host's scene and
// the backend stand-in; then the rules they rest on: goal and fixed-reward progress, the rating bands.
public class RewardTests : GameDataTest
{
    /// <summary>
    /// Every command must answer with an empty string, so any output from a command fails the test
    /// at that command.
    /// </summary>
    static void Run(params string[] lines) { foreach (var l in lines) Assert.Equal("", Commands.Run(l)); }

    /// <summary>
    /// Polls until Show's dump contains the text, so callers can wait on a panel or a label rather
    /// than on a fixed delay.
    /// </summary>
    static void Shown(string text) => Until(() => Show().Contains(text));

    /// <summary>Starts the game, makes a player through the wizard and leaves the Mathlab for the menu.</summary>
    static void NewPlayer()
    {
        Scene.Start();
        Scene.Settle();
        // The wizard's screens in the order they appear: each click advances one step, so a
        // reordered or missing step stops the flow on an earlier panel.
        Run("click SkipSignUpButton", "click MaleToggle", "click NextGenderButton", "click Grade1Toggle", "click NextGradeButton", "type NicknameField Sam", "click NextNicknameButton");
        // Waiting for this label confirms the wizard has ended in the Mathlab before the home
        // button is pressed.
        Shown("Answered: 0");
        Run("click HomeButton");
    }

    /// <summary>
    /// GetField returns null for a name that is not a private instance field, so a renamed field
    /// ends in a NullReferenceException here rather than a clear assertion.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    /// <summary>
    /// The order must match the prefix array in Answer, which picks its prefix by the index of the
    /// active panel.
    /// </summary>
    static GameObject[] Panels(SyranexQuestions q) => new[] { q.AnswersVHPanel, q.Answers3Panel, q.Answers2Panel };
    /// <summary>
    /// A step accepts input only while the question panel is shown and an active answer panel's
    /// first button is interactable; between steps the buttons are not ready.
    /// </summary>
    static bool Ready() => SyranexQuestions.INSTANCE.QuestionPanel.activeInHierarchy && Panels(SyranexQuestions.INSTANCE).Any(p => p.activeSelf && p.GetComponentInChildren<Button>().interactable);

    /// <summary>Answers step by step (each subquestion is a step), right or wrong by the step's number, until the end
    /// shows; returns the number of steps.</summary>
    static int AnswerUntil(Func<bool> end, Func<int, bool> right)
    {
        // Counts only steps actually answered: when the end condition already holds, the loop
        // returns before answering.
        for (int steps = 0; ; steps++)
        {
            // The end condition is checked again after the wait, so a round that ends and shows
            // buttons on the same frame is not answered once more.
            Until(() => end() || Ready());
            if (end()) return steps;
            Answer(right(steps));
        }
    }

    /// <summary>Taps the right or a wrong answer of the step shown, after two seconds of reading as a player would.</summary>
    static void Answer(bool right)
    {
        Run("wait 2");
        var q = SyranexQuestions.INSTANCE;
        var panels = Panels(q);
        var current = Field<Question>(q, "_currentQuestion");
        var subs = Field<List<SubquestionItem>>(q, "_subquestions");
        int index = Field<int>(q, "_subquestionIndex");
        // When a question has subquestions and the index is still inside their list, the current
        // subquestion's answer is used; otherwise the question's own. Answers are zero-based.
        int answer = current.sqList.Count > 0 && index < subs.Count ? subs[index].answer : current.answer;
        // Ready guaranteed one active panel, so FindIndex does not return -1 here.
        string prefix = new[] { "AnswerVH_", "Answer3_", "Answer2_" }[Array.FindIndex(panels, p => p.activeSelf)];
        // A wrong answer is the next option, wrapping at two buttons on the Answer2_ panel and
        // three otherwise. For answer 2 on a three-button panel, right clicks Answer3_3 and wrong
        // clicks Answer3_1 ((2+1)%3 = 0, plus 1).
        Run("click " + prefix + ((right ? answer : (answer + 1) % (prefix == "Answer2_" ? 2 : 3)) + 1));
    }

    /// <summary>
    /// The earned amount only reaches the lives after its effect is tapped, so lives are compared
    /// only after Collect.
    /// </summary>
    static void Collect() => Run("wait 1.5", "click EarnEffect(Clone)", "wait 1.5");
    static float Lives => LivesController.instance.GetAmount();

    [Fact]
    public void L6_ADeathOffersTheReviveRoundAndGivingUpLoses()
    {
        NewPlayer();
        // Starts with 65 lives, so that the later checks can tell unpaid revives from paid single
        // questions.
        Run("call LivesController.SetAmount 65 false", "click Level1 Play");
        Until(() => GameController.instance.IsGameStarted() && LimbController.currentLimbController != null);
        Run("wait 2.1", "click GiveUpButton", "wait 1", "click RestartButton"); // a suicide, then a restart
        Until(() => GameController.instance.IsGameStarted() && !LimbController.currentLimbController.isDead);
        var integration = UnityEngine.Object.FindObjectOfType<SyranexIntegration>();
        var first = LimbController.currentLimbController;
        // The level's start, kept for comparison with the spawn position recorded during play.
        var start = LevelController.instance.GetSelectedLevelObject().GetStartPosition().position;
        // Moves the character away from the start, so a recorded position can differ from it.
        Run("touch 100 100", "wait 1", "release", "wait 2");
        Assert.False(Field<bool>(integration, "useSpawnPosition")); // only the restart's recorder runs, not yet 5 s on
        // Lets play run past the 5 s mark, after which a spawn position is expected to have been
        // recorded (checked after the revive).
        Run("wait 3");
        // Kills the character directly through a hazard hit, with no hazard object or contact
        // point.
        first.HitHazard(null, null, Vector3.zero);
        Shown("panel StartPanel");
        string offer = Show();
        // The death opens a two-question revive offer instead of ending the game, and the game
        // screen is hidden behind it.
        Assert.Contains("StartText: Answer 2 questions Win 20 diamonds to revive", offer);
        Assert.Contains("buttons: NoButton, YesButtonOne, MathlabButtonOne", offer);
        Assert.DoesNotContain("GameScreen", offer);

        // The Mathlab on the way keeps the offer open.
        Run("click MathlabButtonOne");
        Shown("panel MathlabPanel");
        Run("click HomeButton");
        Assert.Contains("panel StartPanel", Show());

        Run("click YesButtonOne");
        Shown("RewardCounter: 0 / 2");
        // A revive replaces the character object, so a new currentLimbController marks the end of
        // the round.
        AnswerUntil(() => LimbController.currentLimbController != first, i => true);
        var recorded = Field<Vector3>(integration, "spawnPosition");
        Assert.NotEqual(start, recorded);
        // The revived character stands 0.2 above the recorded spawn, not at the level start.
        Assert.Equal(recorded + new Vector3(0, 0.2f, 0), LimbController.currentLimbController.transform.position);
        Assert.True(GameController.instance.IsGameStarted());
        Assert.Contains("screen GameScreen (current)", Show());
        Assert.True(integration.controlArrows.activeSelf);
        // Reviving costs and pays no lives: still the 65 set at the start.
        Assert.Equal(65, Lives);

        // Another death, given up: the game ends as a loss.
        Run("wait 2.5");
        LimbController.currentLimbController.HitHazard(null, null, Vector3.zero);
        Shown("panel StartPanel");
        // Declining the offer ends the game and returns to the level screen.
        Run("click NoButton");
        Shown("Level Number: Level 1");
        Assert.False(GameController.instance.IsGameStarted());

        // Outside a game single questions pay lives.
        Run("click AskQuestionsButton");
        string single = Show();
        Assert.Contains("StartText: Answer questions to win more diamonds", single);
        Assert.Contains("buttons: YesButtonTwo, MathlabButtonOne", single);
        Run("click YesButtonTwo");
        var reward = SyranexRewardSystem.INSTANCE;
        // Every step answered right, so each is paid; the count of steps sets the expected sum.
        int steps = AnswerUntil(() => reward.EndPanel.activeSelf, i => true);
        Assert.Contains("Text: +    " + 10 * steps, Show());
        Run("click EndGiveUpButton");
        Collect();
        // Ten lives per step: with 3 steps the end text shows "+    30" and lives go from 65 to 95
        // after collecting.
        Assert.Equal(65 + 10 * steps, Lives);
        Assert.Contains("screen GameScreen (current)", Show());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void L7_ShopPaysAnOfferOnlyOnceItsAnswersAreReachedKeepingProgressAcrossLaunches()
    {
        NewPlayer();
        Run("click ShopButton");
        var shop = SyranexShop.INSTANCE;
        string offers = Show();
        foreach (var n in new[] { "JackpotText: 20", "SmallGoldText: 5", "MediumGoldText: 15", "LargeGoldText: 30" })
            Assert.Contains(n + " Correct Answers\n", offers);
        // A new player has no progress, so no bar is shown.
        Assert.All(shop.SmallGoldProgress.Bars, b => Assert.False(b.gameObject.activeSelf));

        // Three right of five: nothing is paid, the progress stays, the menu stays.
        Run("click SmallGoldButton");
        Assert.Contains("StartText: Answer 5 questions Win 30 gold", Show());
        Run("click YesButtonOne");
        // The first three steps are right and the rest wrong, giving 3 of 5.
        AnswerUntil(() => SyranexRewardSystem.INSTANCE.EndPanel.activeSelf, i => i < 3);
        Assert.Contains("EndText: 3 / 5", Show());
        Run("click EndGiveUpButton");
        // Giving up a shop round pays nothing: lives are still the new player's 500.
        Assert.Equal(500, Lives);
        Assert.Contains("screen MainScreen (current)", Show());
        Assert.Contains("SmallGoldText: 5 Correct Answers\\n", Show());
        // Exactly the first three of the five bars show the filled sprite, one per right answer
        // kept.
        Assert.Equal(new[] { true, true, true, false, false }, shop.SmallGoldProgress.Bars.Select(b => b.gameObject.activeSelf && b.sprite == shop.SmallGoldProgress.ImageFilled));
        // Progress is stored under a per-offer PlayerPrefs key, which is what lets it survive the
        // relaunch below.
        Assert.Equal(3, PlayerPrefs.GetInt("SyranexReward-goldsmall"));

        // A new launch: two answers to go, then the reward, and the offer starts over.
        Scene.Start();
        Scene.Settle();
        // With a player already made, the new launch opens straight to the Mathlab.
        Shown("panel MathlabPanel");
        Run("click LearningShopButton", "click SmallGoldButton");
        // Only the gap is asked for: 5 needed minus 3 kept leaves 2.
        Assert.Contains("StartText: Answer 2 questions Win 30 gold", Show());
        Assert.Equal(3, SyranexShop.INSTANCE.SmallGoldProgress.Bars.Count(b => b.sprite == b.GetComponentInParent<SyranexProgressBar>().ImageFilled));
        Run("click YesButtonOne");
        // Reaching the goal resets the stored progress to 0, which marks the end of the round.
        AnswerUntil(() => PlayerPrefs.GetInt("SyranexReward-goldsmall") == 0, i => true);
        Shown("Earn Amount: +30");
        Collect();
        // The 30 gold is paid into lives: 500 + 30 = 530.
        Assert.Equal(530, Lives);
        Assert.Equal(0, PlayerPrefs.GetInt("SyranexReward-goldsmall"));
        Assert.DoesNotContain("SmallGoldText: 5 Correct Answers\\n", Show());
        Assert.All(SyranexShop.INSTANCE.SmallGoldProgress.Bars, b => Assert.False(b.gameObject.activeSelf));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void L8_ReportsShowTheDownloadedStatisticsAfterAnAnonymousAccountSignsUp()
    {
        NewPlayer();
        var player = SyranexRegistration.INSTANCE.GetUserRegistration().GetPlayer();
        // Answers that reached the backend: two weeks ago 1 of 2 right; now 9 of 10 in one subtopic, 1 of 3 in another.
        var stats = new StatisticManager();
        // Dates are in seconds since the Unix epoch; the older batch sits 14 days back, two weekly
        // periods before now.
        double now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds, before = now - 14 * 86400;
        var answers = new[] { ("g1-add10", 2, 1, before), ("g1-add10", 10, 9, now), ("g1-sub10", 3, 1, now) };
        int n = 0;
        foreach (var (sub, count, ok, date) in answers)
            for (int i = 0; i < count; i++)
                stats.Save(new StatItem { id = "r" + n++, playerId = player.id, subtopicId = sub, questionId = sub + "-q1", answer = i < ok ? 1 : 0, grade = 1, date = date });
        stats.SendStatAndUpdateQuestions(new List<string> { player.id }, SyranexMathlab.Instance);
        // The send is asynchronous; the local queue empties once it is done.
        Until(() => stats.GetStatistic().Count == 0);

        // The Mathlab downloads them into the local database.
        Run("click MathlabButton");
        // Opening the Mathlab downloads the 15 answers into the local database, which the summary
        // reads.
        Until(() => stats.GetSummary(player.id, 1).QuestionsAnswered == 15);
        Run("click StatisticsButton");
        string form = Show();
        Assert.Contains("panel UpdateUserPanel", form);
        // Without a signed-up account, the statistics open the sign-up form and the report's
        // numbers are not shown.
        Assert.Contains("SignupButton (off)", form);
        Assert.DoesNotContain("NumberOfQuestions", form);

        Run("type SignupEmailField parent@example.com", "type SignupPasswordField secret1", "click SignupButton");
        Until(() => !UnityEngine.Object.FindObjectOfType<SyranexStatistics>().UpdateUserPanel.activeSelf);
        Assert.True(SyranexRegistration.INSTANCE.GetUserRegistration().HasSignedUp());
        Run("wait 0.2");
        string report = Show();
        Assert.Contains("NumberOfQuestions: 15", report);
        // 11 right of 15 (1 + 9 + 1) gives 73.3%. The addition subtopic has 10 of 12, 83.3%, in
        // the default list; subtraction's 1 of 3 does not appear there.
        Assert.Contains("PercentageCorrect: 73.3%", report);
        Assert.Contains("Subtopic: Add 2 numbers up to 10\n  Percentage: 83.3%", report);
        Assert.DoesNotContain("Subtract", report);
        Assert.Contains("ProgressAxis: Weekly", report);
        var s = UnityEngine.Object.FindObjectOfType<SyranexStatistics>();
        // Weekly points: 1 of 2 two weeks ago is 50, the week between has no answers and shows 0,
        // and this week 10 of 13 is 76.9.
        Assert.Equal(new[] { 50f, 0f, 76.9f }, s.ProgressGraphSeries.pointValues.Take(3).Select(p => (float)Math.Round(p.y, 1)));
        // Column numbers are shown only for the three periods that exist.
        Assert.Equal(new[] { true, true, true, false }, s.ProgressColumnNumbers.Take(4).Select(t => t.enabled));
        Assert.Equal(73.3f, s.QuestionStyleGraphSeries1.pointValues[0].y, 1);
        Assert.Equal((float)stats.GetSummary(player.id, 1).Style[0].GradeAnswersPercent, s.QuestionStyleGraphSeries2.pointValues[0].y, 1);

        Run("click WeakToggle");
        // 1 of 3 is 33.3%, below 60, so subtraction is listed under weak.
        Assert.Contains("Subtopic: Subtract 2 numbers up to 10\n  Percentage: 33.3%", Show());
        Run("click QuarterlyToggle", "wait 0.2");
        Assert.Contains("ProgressAxis: Quarterly", Show());
        Run("click StatisticsGrade2Toggle", "wait 0.2");
        // Grade 2 has no answers, so its report counts 0.
        Assert.Contains("NumberOfQuestions: 0", Show());
        Run("click StatisticsBackButton");
        Assert.Contains("panel MathlabPanel", Show());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void L9_ExampleSceneStartsRoundsIgnoresPressesUnderTheOverlayAndCountsCoins()
    {
        NewPlayer();
        Run("click SceneButton");
        Shown("panel ExamplePanel");
        // The example panel shows first, then the Mathlab opens over it.
        Shown("panel MathlabPanel");
        Run("click HomeButton");

        Run("click AskSingleQuestionButton");
        Assert.Contains("StartText: Answer questions to win more diamonds", Show());
        // These presses fall under the open offer, and the dump that follows shows they opened
        // neither the shop nor the Mathlab.
        Run("click OpenShopButton", "click AskCurrencyGoalButton", "click BackToMathlabButton");
        string under = Show();
        Assert.DoesNotContain("ShopPanel", under);
        Assert.DoesNotContain("MathlabPanel", under);
        Assert.Contains("StartText: Answer questions to win more diamonds", under);
        Run("click YesButtonTwo");
        var reward = SyranexRewardSystem.INSTANCE;
        int steps = AnswerUntil(() => reward.EndPanel.activeSelf, i => true);
        Run("click EndGiveUpButton");
        // Outside the game, the rewards go to the example's coins: 10 per step.
        Assert.Contains("Coins: " + 10 * steps, Show());
        Assert.DoesNotContain("Earn Amount", Show()); // the game's lives effect is not in this scene

        // The goal round: up to 80 coins, the goal button then off.
        Run("click AskCurrencyGoalButton");
        // The gap to 80 coins in questions of 10, rounded up. After 3 steps (30 coins), (80 - 30 +
        // 9) / 10 = 5 questions for 50.
        int need = (80 - 10 * steps + 9) / 10;
        Assert.Contains("StartText: Answer " + need + " questions Win " + need * 10 + " diamonds to revive", Show());
        Run("click YesButtonOne");
        // The goal round stops at an end panel every few questions and must be continued; the UI
        // turns off once the goal is reached.
        while (SyranexUI.Instance.IsEnabled())
        {
            AnswerUntil(() => reward.EndPanel.activeSelf || !SyranexUI.Instance.IsEnabled(), i => true);
            if (reward.EndPanel.activeSelf) Run("click ContinueButton");
        }
        var example = UnityEngine.Object.FindObjectOfType<SyranexExample>();
        Assert.True(example.Coins >= 80, Show());
        // The goal button is turned off once the coins reach 80, and resetting them to 0 turns it
        // on again.
        Assert.Contains("AskCurrencyGoalButton (off)", Show());
        Run("click ResetCoinsButton");
        Assert.Contains("Coins: 0\n  buttons: AskCurrencyGoalButton, ", Show());

        Run("click OpenShopButton");
        Assert.Contains("panel ShopPanel", Show());
        Run("click CloseShopButton", "click BackToMathlabButton");
        Shown("panel MathlabPanel");

        // Back in the game: the example's rewards paid no lives there.
        Run("click HomeButton", "click GameButton");
        Shown("screen MainScreen (current)");
        // The example's rewards went to coins only: lives are still the new player's 500.
        Assert.Equal(500, Lives);
        Assert.Empty(Engine.Exceptions);
    }
    [Fact]
    public void GoalRoundsAskForTheGapAndPayTheirAnswersFixedRewardsOnlyWhenReachedKeepingProgress()
    {
        Scene.Start();
        Scene.Settle();
        var reward = SyranexRewardSystem.INSTANCE;
        var paid = new List<(string, int)>();
        // Records every payment as (id, amount), so the checks can count payments as well as read
        // their values.
        reward.RewardEvent += (id, amount) => paid.Add((id, amount));

        // A goal of 80 from 35 at 10 a question: 5 questions; the round stops every 5 attempts; giving up pays the right ones.
        reward.StartWithTargetCurrencyGoal("revive", 80, 35, 10, " to go", true);
        Assert.Equal("Answer 5 questions Win 50 diamonds to go", reward.StartText.text);
        // Three of these five are right, which the end panel shows as "3 / 5" after the round
        // stops.
        foreach (var right in new[] { true, true, false, false, true }) reward.AnsweredQuestion(right, true);
        reward.GoToNextQuestion();
        Assert.Equal("3 / 5", reward.EndText.text);
        reward.GiveUp();
        // Giving up pays only the right answers: 3 × 10 = 30.
        Assert.Equal(("revive", 30), paid.Single());
        Assert.False(SyranexUI.Instance.IsEnabled());

        // From 61: 2 questions; a right subquestion counts; the round ends once the last question is done.
        reward.StartWithTargetCurrencyGoal("revive", 80, 61, 10, "", false);
        Assert.True(reward.YesButtonTwo.activeSelf && !reward.NoButton.activeSelf);
        // A right subquestion (second argument false) counts toward the goal without ending the
        // round.
        reward.AnsweredQuestion(true, false);
        Assert.False(reward.CompletePanel.activeSelf);
        reward.AnsweredQuestion(true, true);
        // The second right answer completes the question and reaches the goal: 2 × 10.
        Assert.Equal("+    20", reward.CompleteText.text);
        reward.GoToNextQuestion();
        Assert.Equal(("revive", 20), paid.Last());

        // A fixed reward: each right answer is saved at once and restored on the next launch; giving up pays nothing;
        // reaching it pays the reward's whole share per question (250 / 20 = 12 each) and starts over.
        reward.StartWithFixedReward("jackpot", 20, "the Jackpot!", 250, true);
        reward.AnsweredQuestion(true, true);
        reward.AnsweredQuestion(false, true);
        reward.AnsweredQuestion(true, true);
        // Two right of three are saved at once.
        Assert.Equal(2, PlayerPrefs.GetInt("SyranexReward-jackpot"));
        reward.GiveUp();
        // Still the two goal-round payments: giving up a fixed reward pays nothing.
        Assert.Equal(2, paid.Count);
        Scene.Start();
        Scene.Settle();
        reward = SyranexRewardSystem.INSTANCE;
        // The relaunch makes a new reward system, so the handler must be attached again.
        reward.RewardEvent += (id, amount) => paid.Add((id, amount));
        reward.StartWithFixedReward("jackpot", 20, "the Jackpot!", 250, true);
        // The two saved answers were restored: 20 - 2 = 18 to go.
        Assert.Equal("Answer 18 questions Win the Jackpot!", reward.StartText.text);
        for (int i = 0; i < 18; i++) reward.AnsweredQuestion(true, true);
        reward.GoToNextQuestion();
        // The share per question is 250 / 20 = 12 with integer division, so the 20 answers pay
        // 240, not 250.
        Assert.Equal(("jackpot", 240), paid.Last());
        Assert.Equal(0, PlayerPrefs.GetInt("SyranexReward-jackpot"));
        // Right answers across all rounds: 3 and 2 in the goal rounds, plus 2 and 18 for the
        // jackpot, give 25.
        Assert.Equal(25, PlayerPrefs.GetInt("syranex_correctanswers"));
    }

    [Fact]
    public void RatingsSplitIntoWeakBelowSixtyGoodBelowEightyAndStrongAndTheGraphsTakeTwelvePeriods()
    {
        Scene.Start();
        Scene.Settle();
        var stats = UnityEngine.Object.FindObjectOfType<SyranexStatistics>();
        stats.ShowStatisticsPanel(1, false);
        // Every subtopic gets a grade percent of 70, which the second style series is expected to
        // show.
        SubtopicSummary Sub(string name, double percent) => new SubtopicSummary { Name = name, CorrectAnswersPercent = percent, GradeAnswersPercent = 70 };
        stats.UpdateStatisticsPanel(new Summary
        {
            QuestionsAnswered = 40, CorrectPercent = 71.5,
            Subtopics = new[] { Sub("a", 59.9), Sub("b", 60), Sub("c", 79.9), Sub("d", 80), Sub("e", 100), Sub("f", 0) },
            Weekly = Enumerable.Range(1, 13).Select(i => new ASummary { Number = i, CorrectAnswersPercent = i }).ToArray(),
            Monthly = new[] { new ASummary { CorrectAnswersPercent = 45 } },
            Style = new[] { Sub("Language", 55), Sub("Story", 99) },
        });
        string Rated() => string.Join(",", stats.ScrollContent.GetComponentsInChildren<Text>().Where(t => t.name == "Subtopic").Select(t => t.text));
        Run("wait 0.2");
        // Strong is 80 and above by default: d (80) and e (100), while 79.9 is not.
        Assert.Equal("d,e", Rated());
        // A RatingsEnd element closes the list, after the subtopic rows.
        Assert.Equal("RatingsEnd(Clone)", stats.ScrollContent.GetChild(stats.ScrollContent.childCount - 1).name);
        Run("click GoodToggle");
        // Good is 60 up to below 80: b and c.
        Assert.Equal("b,c", Rated());
        Run("click WeakToggle");
        // Weak is below 60: a (59.9) and f (0).
        Assert.Equal("a,f", Rated());

        // Of the 13 weekly entries, the graph takes the first twelve (values 1 to 12).
        Assert.Equal(Enumerable.Range(1, 12).Select(i => (float)i), stats.ProgressGraphSeries.pointValues.Select(p => p.y));
        Run("click MonthlyToggle", "wait 0.2");
        // With one monthly entry, the first point is 45 and the points after it are 0.
        Assert.Equal(new[] { 45f, 0, 0 }, stats.ProgressGraphSeries.pointValues.Take(3).Select(p => p.y));
        // Only the existing period gets its column number.
        Assert.Equal(new[] { true, false }, stats.ProgressColumnNumbers.Take(2).Select(t => t.enabled));
        // The three-point style graphs carry only the first style entry (55 right, 70 grade), in
        // their last point; the other points are zero.
        Assert.Equal(new[] { 0f, 0, 55 }, stats.QuestionStyleGraphSeries1.pointValues.Select(p => p.y));
        Assert.Equal(new[] { 0f, 0, 70 }, stats.QuestionStyleGraphSeries2.pointValues.Select(p => p.y));
        Assert.Contains("PercentageCorrect: 71.5%", Show());
    }
}
