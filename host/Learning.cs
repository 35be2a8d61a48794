// The learning canvas (one object holding the learning scripts, which find each other with GetComponent, and their
// panels as its children; it is kept across scene loads) and scene 1, the reward-system example.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scene
    {
        /// <summary>Built once: the registration keeps its object across scene loads, so a later scene finds it there.</summary>
        static void Learning()
        {
            // The guard reads only the registration's static INSTANCE. Every step below assumes no
            // learning object exists yet, so the guard must stay first; otherwise a second call
            // would add a second root with another set of learning scripts.
            if (SyranexRegistration.INSTANCE != null) return;
            // Every learning panel below is given r, this root's transform, as its parent
            // argument, and every learning script is added to this same root object.
            var root = UiRoot("Learning");
            var r = root.transform;
            // The overlay behind the learning panels (its first child), which SyranexUI.Toggle shows and hides.
            Img(r, "SyranexOverlay").gameObject.AddComponent<SyranexUI>();
            // Component order is Start order: the mathlab hooks the registration before the registration's Start uses it.
            var load = root.AddComponent<SyranexLoadScreen>();
            // This component sits on the same object as SyranexQuestions because
            // SetupQuestionVisual fetches that component with GetComponent on its own object. It
            // does so to reach VisualHintTarget, which is assigned under the question panel
            // further down.
            root.AddComponent<SyranexVisualHintCreator>();
            var questions = root.AddComponent<SyranexQuestions>();
            var reward = root.AddComponent<SyranexRewardSystem>();
            var mathlab = root.AddComponent<SyranexMathlab>();
            var reg = root.AddComponent<SyranexRegistration>();
            var stats = root.AddComponent<SyranexStatistics>();
            var pick = root.AddComponent<SyranexPickPlayer>();
            var shop = root.AddComponent<SyranexShop>();

            var audio = Go("Learning Audio", r);
            foreach (var n in new[] { "ButtonClick", "AnswerRight", "AnswerWrong", "Subquestion", "CoinCollect", "HighscoreWin" })
                Go(n, audio.transform).AddComponent<AudioSource>().clip = Clip(n);
            // The manager is added to the audio parent only after all six children and their clips
            // are in place.
            audio.AddComponent<SyranexAudioManager>();

            // Parent account: sign up, log in, skip, reset the password. Active, as in the scene: a saved player's start hides it.
            var register = Go("RegisterUserPanel", r);
            var g = register.transform;
            reg.RegisterUserPanel = register;
            // Both fields report to EnableButtons. The two buttons that act on their contents,
            // login and sign-up, are the ones created with false, while forgot-password and skip
            // get no such argument.
            reg.EmailField = Field(g, "EmailField", reg.EnableButtons);
            reg.PasswordField = Field(g, "PasswordField", reg.EnableButtons);
            reg.LoginButton = Btn(g, "LoginButton", reg.AlreadyHaveAccount, false);
            reg.SignUpButton = Btn(g, "SignUpButton", reg.RegisterUser, false);
            reg.ForgotPasswordButton = Btn(g, "ForgotPasswordButton", reg.ShowForgotPasswordPanel);
            reg.SkipSignUpButton = Btn(g, "SkipSignUpButton", reg.SkipSignup);
            reg.AlertPanel = Go("AlertPanel", g, false);
            reg.AlertHeaderText = Txt(reg.AlertPanel.transform, "AlertHeader");
            reg.AlertMessageText = Txt(reg.AlertPanel.transform, "AlertMessage");
            // The OK button is stored in no field; its HideErrorPanel listener is its only tie to
            // the registration, and the click command reaches it by the name AlertOkButton.
            Btn(reg.AlertPanel.transform, "AlertOkButton", reg.HideErrorPanel);
            reg.ForgotPasswordPanel = Go("ForgotPasswordPanel", g, false);
            reg.ForgotPasswordField = Field(reg.ForgotPasswordPanel.transform, "ForgotPasswordField");
            reg.ResetPasswordButton = Btn(reg.ForgotPasswordPanel.transform, "ResetPasswordButton", reg.ForgotPassword);

            // A child player: gender, grade, nickname.
            reg.GenderPanel = Go("GenderPanel", r, false);
            // The same group value goes to both toggles, and both toggles call ToggleGender. Next
            // and Skip both call NextGenderPanel; only Next is created with false.
            var genders = Group(reg.GenderPanel);
            reg.MaleToggle = Tgl(reg.GenderPanel.transform, "MaleToggle", genders, reg.ToggleGender);
            reg.FemaleToggle = Tgl(reg.GenderPanel.transform, "FemaleToggle", genders, reg.ToggleGender);
            reg.NextGenderButton = Btn(reg.GenderPanel.transform, "NextGenderButton", reg.NextGenderPanel, false);
            reg.SkipGenderButton = Btn(reg.GenderPanel.transform, "SkipGenderButton", reg.NextGenderPanel);
            reg.GradePanel = Go("GradePanel", r, false);
            var grades = Group(reg.GradePanel);
            // ToArray creates each toggle exactly once and makes them indexable. Range(1, 5)
            // yields the names Grade1Toggle to Grade5Toggle, so element 2, made with i = 3, lands
            // in reg.Grade3Toggle on the next line.
            var gradeToggles = Enumerable.Range(1, 5).Select(i => Tgl(reg.GradePanel.transform, "Grade" + i + "Toggle", grades, reg.ToggleGrade)).ToArray();
            (reg.Grade1Toggle, reg.Grade2Toggle, reg.Grade3Toggle, reg.Grade4Toggle, reg.Grade5Toggle) = (gradeToggles[0], gradeToggles[1], gradeToggles[2], gradeToggles[3], gradeToggles[4]);
            reg.NextGradeButton = Btn(reg.GradePanel.transform, "NextGradeButton", reg.NextGradePanel, false);
            // The back button is not stored; PreviousGradePanel is its only link to the
            // registration.
            Btn(reg.GradePanel.transform, "BackGradeButton", reg.PreviousGradePanel);
            reg.NicknamePanel = Go("NicknamePanel", r, false);
            var nick = reg.NicknamePanel.transform;
            reg.NicknameField = Field(nick, "NicknameField", reg.ChangeNicknameField);
            reg.BackNicknameButton = Btn(nick, "BackNicknameButton", reg.PreviousNicknamePanel);
            // Next on the nickname panel calls RegisterPlayer and, like the other forward buttons,
            // is created with false. The nickname field reports to ChangeNicknameField.
            reg.NextNicknameButton = Btn(nick, "NextNicknameButton", reg.RegisterPlayer, false);
            // The player alert and its texts are given the nickname panel's transform rather than
            // r, apart from the account alert, which is given the register panel's transform.
            reg.PlayerAlertPanel = Go("PlayerAlertPanel", nick, false);
            reg.AlertPlayerHeaderText = Txt(reg.PlayerAlertPanel.transform, "PlayerAlertHeader");
            reg.AlertPlayerMessageText = Txt(reg.PlayerAlertPanel.transform, "PlayerAlertMessage");
            Btn(reg.PlayerAlertPanel.transform, "PlayerAlertOkButton", reg.HidePlayerErrorPanel);

            // Picking one of several players.
            pick.PickPlayerPanel = Go("PickPlayerPanel", r, false);
            pick.ContentPanel = Go("PlayerList", pick.PickPlayerPanel.transform);
            // The picker stores the close control as a GameObject, so only the button's gameObject
            // is kept; the reward buttons further down are stored the same way.
            pick.ClosePanelButton = Btn(pick.PickPlayerPanel.transform, "ClosePickPlayerButton", pick.ClosePanel).gameObject;
            var player = UiRoot("PlayerButton");
            player.AddComponent<Image>();
            player.AddComponent<Button>();
            Txt(player.transform, "PlayerName");
            Txt(player.transform, "Grade");
            // The player row is assembled from its own UI root, with PlayerName and Grade texts,
            // and the picker keeps only what MakePrefab returns. NewPlayerButton is assembled the
            // same way with a New player label.
            pick.PickPlayerPrefab = Engine.MakePrefab(player);
            var newPlayer = UiRoot("NewPlayerButton");
            newPlayer.AddComponent<Image>();
            newPlayer.AddComponent<Button>();
            Txt(newPlayer.transform, "NewPlayerLabel", "New player");
            pick.NewPlayerPrefab = Engine.MakePrefab(newPlayer);

            // The mathlab: the player's heading (it opens their profile), grades, topics and subtopics, its menu.
            var lab = Go("MathlabPanel", r, false);
            var l = lab.transform;
            // One panel object is stored in both the mathlab and the registration, so either
            // script acts on the same panel. MenuPanel is shared between them in the same way.
            mathlab.MathlabPanel = reg.MathlabPanel = lab;
            mathlab.ChooseGradeText = Txt(Btn(l, "EditPlayerButton", reg.EditPlayerProfile).transform, "ChooseGrade");
            mathlab.DownloadingStatsText = Txt(l, "DownloadingStats");
            mathlab.TopicNameText = Txt(l, "TopicName");
            var labGrades = Group(lab);
            // Each setter is wrapped in its own lambda that captures that element, so every toggle
            // calls a different setter. The Select index runs from 0 to 4 and the names use index
            // + 1, so SetGrade3 at index 2 becomes MathlabGrade3Toggle and then
            // mathlab.Grade3Toggle.
            var labToggles = new System.Action[] { mathlab.SetGrade1, mathlab.SetGrade2, mathlab.SetGrade3, mathlab.SetGrade4, mathlab.SetGrade5 }
                .Select((set, i) => Tgl(l, "MathlabGrade" + (i + 1) + "Toggle", labGrades, () => set())).ToArray();
            (mathlab.Grade1Toggle, mathlab.Grade2Toggle, mathlab.Grade3Toggle, mathlab.Grade4Toggle, mathlab.Grade5Toggle) = (labToggles[0], labToggles[1], labToggles[2], labToggles[3], labToggles[4]);
            mathlab.ContentPanel = Go("Topics", l);
            mathlab.TopicBackButton = Btn(l, "TopicBackButton", mathlab.TopicBack);
            mathlab.SelectedTopicSprite = Sprite.Blank("Selected Topic");
            Btn(l, "StatisticsButton", mathlab.OpenStatistics);
            Btn(l, "MathlabMenuButton", mathlab.MenuOpen);
            Btn(l, "HomeButton", mathlab.Home);
            Btn(l, "LearningShopButton", shop.OpenShop);
            var topic = UiRoot("Topic");
            topic.AddComponent<Image>();
            topic.AddComponent<Button>();
            topic.AddComponent<SyranexTopic>();
            Txt(topic.transform, "TopicName");
            Img(topic.transform, "TopicImage");
            Txt(topic.transform, "Percentage");
            Txt(topic.transform, "Answered");
            // The three stars and the fade start with their component disabled, so a topic made
            // from this prefab shows none of them until something enables them.
            foreach (var n in new[] { "Star 1", "Star 2", "Star 3", "TopicFade" }) Img(topic.transform, n).enabled = false;
            mathlab.TopicPrefab = Engine.MakePrefab(topic);
            var menu = Go("MenuPanel", r, false);
            mathlab.MenuPanel = reg.MenuPanel = menu;
            Btn(menu.transform, "CloseMenuButton", mathlab.MenuClose);
            Btn(menu.transform, "ChangePlayerButton", mathlab.ChangePlayer);
            Btn(menu.transform, "HelpButton", mathlab.HelpOpen);
            Btn(menu.transform, "PrivacyButton", mathlab.PrivacyOpen);
            Btn(menu.transform, "SupportButton", mathlab.SupportOpen);
            (mathlab.HelpPanel, mathlab.PrivacyPanel, mathlab.SupportPanel) = (Go("HelpPanel", r, false), Go("PrivacyPanel", r, false), Go("SupportPanel", r, false));
            Btn(mathlab.HelpPanel.transform, "CloseHelpButton", mathlab.HelpClose);
            Btn(mathlab.PrivacyPanel.transform, "ClosePrivacyButton", mathlab.PrivacyClose);
            Btn(mathlab.SupportPanel.transform, "CloseSupportButton", mathlab.SupportClose);

            // A question: top bar, main question, subquestion box, two, three or visual-hint answers with their markers.
            var qp = Go("QuestionPanel", r, false);
            var q = qp.transform;
            questions.QuestionPanel = qp;
            // Each normal element is made with no active flag and its visual-hint counterpart with
            // false. This pairs TopBar with VisualHintTopBar and MainQuestion with
            // VisualHintMainQuestion.
            questions.LSNormalTopbar = Go("TopBar", q);
            questions.TopBarText = Txt(questions.LSNormalTopbar.transform, "TopBarText");
            questions.RewardCounter = Txt(questions.LSNormalTopbar.transform, "RewardCounter");
            questions.LSVisualHintTopbar = Go("VisualHintTopBar", q, false);
            // Coin is reused as a name under this top bar, under every answer button and under the
            // correct panel, and none of these objects is stored. A lookup by that name alone
            // therefore finds several objects.
            Go("Coin", questions.LSVisualHintTopbar.transform);
            Txt(questions.LSVisualHintTopbar.transform, "RewardText");
            Txt(questions.LSVisualHintTopbar.transform, "Text (1)");
            questions.LSNormalMainQuestion = Go("MainQuestion", q);
            questions.QuestionText1 = Txt(Go("QuestionBox", questions.LSNormalMainQuestion.transform).transform, "QuestionText");
            questions.LSVisualHintMainQuestion = Go("VisualHintMainQuestion", q, false);
            Txt(questions.LSVisualHintMainQuestion.transform, "VisualHintQuestionText");
            var sub = Go("SubquestionBox", q);
            questions.SubquestionAnimator = sub.AddComponent<Animator>();
            questions.SubQuestionNumberText = Txt(Go("SubquestionHeader", sub.transform).transform, "SubquestionNumber");
            questions.QuestionText2 = Txt(Go("SubquestionTextBox", sub.transform).transform, "SubquestionText");
            (Text text, GameObject correct) Answer(Transform panel, string n, int index, bool image = false)
            {
                // Index 0 wires AnswerQuestion0, index 1 wires AnswerQuestion1, and any other
                // value wires AnswerQuestion2, so Answer3_3 with index 2 calls AnswerQuestion2.
                // The answer text and the correct marker, which is created with false, come back
                // as a tuple.
                var b = Btn(panel, n, index == 0 ? questions.AnswerQuestion0 : index == 1 ? questions.AnswerQuestion1 : questions.AnswerQuestion2);
                var text = Txt(b.transform, n + "Text");
                // Only the three-answer panel asks for the symbol, and the AnswerButtonImg3
                // lookups below depend on it.
                if (image) Img(b.transform, n + "Symbol");
                var correct = Go(n + "Correct", b.transform, false);
                Go("Coin", b.transform);
                return (text, correct);
            }
            // Each panel's answers are numbered from 0, so the first button of every panel calls
            // AnswerQuestion0 and the visual-hint answers share the three-answer methods.
            questions.Answers2Panel = Go("Answers2Panel", q, false);
            (questions.AnswerButtonText2_1, questions.CorrectImage2_1) = Answer(questions.Answers2Panel.transform, "Answer2_1", 0);
            (questions.AnswerButtonText2_2, questions.CorrectImage2_2) = Answer(questions.Answers2Panel.transform, "Answer2_2", 1);
            questions.Answers3Panel = Go("Answers3Panel", q, false);
            (questions.AnswerButtonText3_1, questions.CorrectImage3_1) = Answer(questions.Answers3Panel.transform, "Answer3_1", 0, true);
            (questions.AnswerButtonText3_2, questions.CorrectImage3_2) = Answer(questions.Answers3Panel.transform, "Answer3_2", 1, true);
            (questions.AnswerButtonText3_3, questions.CorrectImage3_3) = Answer(questions.Answers3Panel.transform, "Answer3_3", 2, true);
            // The text's parent is the answer button. This takes the second Image found from the
            // button downward, counting inactive ones. GetComponentsInChildren lists the button's
            // own components before its children's, so the Symbol is picked only while the button
            // has an Image of its own and nothing created before the Symbol in Answer carries one.
            questions.AnswerButtonImg3_1 = questions.AnswerButtonText3_1.transform.parent.GetComponentsInChildren<Image>(true)[1];
            questions.AnswerButtonImg3_2 = questions.AnswerButtonText3_2.transform.parent.GetComponentsInChildren<Image>(true)[1];
            questions.AnswerButtonImg3_3 = questions.AnswerButtonText3_3.transform.parent.GetComponentsInChildren<Image>(true)[1];
            questions.AnswersVHPanel = Go("AnswersVisualHintPanel", q, false);
            (questions.AnswerButtonTextVH_1, questions.CorrectImageVH_1) = Answer(questions.AnswersVHPanel.transform, "AnswerVH_1", 0);
            (questions.AnswerButtonTextVH_2, questions.CorrectImageVH_2) = Answer(questions.AnswersVHPanel.transform, "AnswerVH_2", 1);
            (questions.AnswerButtonTextVH_3, questions.CorrectImageVH_3) = Answer(questions.AnswersVHPanel.transform, "AnswerVH_3", 2);
            // VisualHint is given the question panel's transform and false. SetupQuestionVisual
            // parents each hint image to this object's transform, and ResetPanel destroys those
            // images again.
            questions.VisualHintTarget = Go("VisualHint", q, false);
            questions.EquationText = Txt(q, "Equation", "", false);
            questions.AnimatingCoin = Go("AnimatingCoin", q, false);

            // Reward rounds: the offer, the round's end, a correct answer, the completed round.
            reward.StartPanel = Go("StartPanel", r, false);
            var s = reward.StartPanel.transform;
            reward.StartText = Txt(s, "StartText");
            // Both yes buttons call StartQuestions, and both mathlab buttons call GoToMathlab. The
            // reward system keeps each of these buttons as a GameObject.
            reward.NoButton = Btn(s, "NoButton", reward.GiveUp).gameObject;
            reward.YesButtonOne = Btn(s, "YesButtonOne", reward.StartQuestions).gameObject;
            reward.YesButtonTwo = Btn(s, "YesButtonTwo", reward.StartQuestions).gameObject;
            reward.MathlabButtonOne = Btn(s, "MathlabButtonOne", reward.GoToMathlab).gameObject;
            reward.EndPanel = Go("EndPanel", r, false);
            var e = reward.EndPanel.transform;
            reward.EndText = Txt(e, "EndText");
            reward.GetCoinsEnd = Go("GetCoinsEnd", e);
            Txt(reward.GetCoinsEnd.transform, "Text");
            Btn(e, "ContinueButton", reward.ContinueQuestions);
            Btn(e, "EndGiveUpButton", reward.GiveUp);
            reward.MathlabButtonTwo = Btn(e, "MathlabButtonTwo", reward.GoToMathlab).gameObject;
            reward.CorrectPanel = Go("CorrectPanel", r, false);
            reward.CorrectText = Txt(reward.CorrectPanel.transform, "CorrectText");
            reward.CorrectTextFixedReward = Txt(reward.CorrectPanel.transform, "CorrectTextFixedReward", "", false);
            Go("Coin", reward.CorrectPanel.transform);
            reward.CompletePanel = Go("CompletePanel", r, false);
            reward.CompleteText = Txt(reward.CompletePanel.transform, "CompleteText");

            // The learning shop: fixed rewards for a number of correct answers, with progress bars.
            shop.ShopPanel = Go("ShopPanel", r, false);
            (Text, SyranexProgressBar) Offer(string n, int bars, UnityEngine.Events.UnityAction click)
            {
                // Each shop entry is built from a button with click as its listener, a progress
                // object whose blank and filled sprites are set in Add's initializer, and the
                // button's text. Bars is 20, 5, 15 and 30 for the jackpot, small, medium and large
                // gold entries.
                var b = Btn(shop.ShopPanel.transform, n + "Button", click);
                var bar = Add<SyranexProgressBar>(Go(n + "Progress", b.transform), x => { x.ImageBlank = Sprite.Blank("Bar Blank"); x.ImageFilled = Sprite.Blank("Bar Filled"); });
                // Range(1, bars) numbers the images from 1. For example, Offer("SmallGold", 5,
                // ...) makes SmallGold Bar 1 to SmallGold Bar 5 and a Bars array of length 5 with
                // indices 0 to 4; each image is passed false.
                bar.Bars = Enumerable.Range(1, bars).Select(i => Img(bar.transform, n + " Bar " + i, false)).ToArray();
                return (Txt(b.transform, n + "Text"), bar);
            }
            (shop.JackpotButtonText, shop.JackpotProgress) = Offer("Jackpot", 20, shop.Jackpot);
            (shop.SmallGoldButtonText, shop.SmallGoldProgress) = Offer("SmallGold", 5, shop.GoldSmall);
            (shop.MediumGoldButtonText, shop.MediumGoldProgress) = Offer("MediumGold", 15, shop.GoldMedium);
            (shop.LargeGoldButtonText, shop.LargeGoldProgress) = Offer("LargeGold", 30, shop.GoldLarge);
            Btn(shop.ShopPanel.transform, "CloseShopButton", shop.CloseShop);
            Btn(shop.ShopPanel.transform, "ShopMathlabButton", shop.GoToMathlab);

            // Parent reports, and the sign-up form for an anonymous account.
            stats.StatisticsPanel = Go("StatisticsPanel", r, false);
            var st = stats.StatisticsPanel.transform;
            // This text is given the statistics panel's transform but is stored on the mathlab
            // script, not on the statistics script.
            mathlab.ChooseGradeStatsText = Txt(st, "StatisticsGrade");
            stats.NumberOfQuestionsText = Txt(st, "NumberOfQuestions");
            stats.PercentageCorrectText = Txt(st, "PercentageCorrect");
            var statGrades = Group(stats.StatisticsPanel);
            // These toggle names differ from the registration's and the mathlab's grade toggles.
            // The click command takes the first active tappable object with a given name, so it
            // cannot confuse the three sets.
            var sg = new System.Action[] { stats.SetGrade1, stats.SetGrade2, stats.SetGrade3, stats.SetGrade4, stats.SetGrade5 }
                .Select((set, i) => Tgl(st, "StatisticsGrade" + (i + 1) + "Toggle", statGrades, () => set())).ToArray();
            (stats.Grade1Toggle, stats.Grade2Toggle, stats.Grade3Toggle, stats.Grade4Toggle, stats.Grade5Toggle) = (sg[0], sg[1], sg[2], sg[3], sg[4]);
            // Here the group comes from a new Periods object, and that object's transform is also
            // the toggles' parent, unlike the grade groups, which use the panel itself. Skills
            // follows the Periods pattern.
            var periods = Group(Go("Periods", st));
            stats.WeeklyToggle = Tgl(periods.transform, "WeeklyToggle", periods, stats.SetWeekly);
            stats.MonthlyToggle = Tgl(periods.transform, "MonthlyToggle", periods, stats.SetMonthly);
            stats.QuarterlyToggle = Tgl(periods.transform, "QuarterlyToggle", periods, stats.SetQuarterly);
            var skills = Group(Go("Skills", st));
            stats.StrongToggle = Tgl(skills.transform, "StrongToggle", skills, stats.SetStrong);
            stats.GoodToggle = Tgl(skills.transform, "GoodToggle", skills, stats.SetGood);
            stats.WeakToggle = Tgl(skills.transform, "WeakToggle", skills, stats.SetWeak);
            // The explicit cast requires Ratings to have a RectTransform and throws
            // InvalidCastException otherwise.
            stats.ScrollContent = (RectTransform)Go("Ratings", st).transform;
            var rating = UiRoot("Rating");
            var panel = Go("Panel", rating.transform);
            foreach (var n in new[] { "Subtopic", "Percentage", "GradePercentage" }) Txt(panel.transform, n);
            stats.RatingsPrefab = Engine.MakePrefab(rating);
            stats.RatingsEndPrefab = Engine.MakePrefab(UiRoot("RatingsEnd"));
            // Series presets pointValues to the given number of points at x = 0, 1, and so on, all
            // with y = 0; for example, 3 points give (0,0), (1,0) and (2,0). ProgressGraph gets 12
            // points, matching the twelve column texts.
            WMG_Series Series(string n, int points) => Add<WMG_Series>(Go(n, st), x => x.pointValues = Enumerable.Range(0, points).Select(i => new Vector2(i, 0)).ToList());
            stats.ProgressGraphSeries = Series("ProgressGraph", 12);
            stats.QuestionStyleGraphSeries1 = Series("QuestionStyleGraphPlayer", 3);
            stats.QuestionStyleGraphSeries2 = Series("QuestionStyleGraphGrade", 3);
            stats.ProgressXAxisType = Txt(st, "ProgressAxis");
            // Each column is passed its own number as a string, from Column 1 with 1 up to Column
            // 12 with 12, so the array index is one less than that number.
            stats.ProgressColumnNumbers = Enumerable.Range(1, 12).Select(i => Txt(st, "Column " + i, i.ToString())).ToArray();
            Btn(st, "StatisticsBackButton", stats.BackToMathlab);
            stats.UpdateUserPanel = Go("UpdateUserPanel", r, false);
            var up = stats.UpdateUserPanel.transform;
            // The sign-up form mirrors the account form: both fields report to
            // stats.EnableButtons, and SignupButton is created with false.
            stats.EmailField = Field(up, "SignupEmailField", stats.EnableButtons);
            stats.PasswordField = Field(up, "SignupPasswordField", stats.EnableButtons);
            stats.SignupButton = Btn(up, "SignupButton", stats.SignupUser, false);
            // Both back buttons, the one on statistics and the one on sign-up, call the same
            // BackToMathlab.
            stats.BackButton = Btn(up, "SignupBackButton", stats.BackToMathlab);
            stats.AlertPanel = Go("SignupAlertPanel", up, false);
            stats.AlertHeaderText = Txt(stats.AlertPanel.transform, "SignupAlertHeader");
            stats.AlertMessageText = Txt(stats.AlertPanel.transform, "SignupAlertMessage");
            Btn(stats.AlertPanel.transform, "SignupAlertOkButton", stats.HideErrorPanel);

            // The load screen: its panel, the pie of the saved share, the flashing text; the download's error text over all.
            load.LoadScreenPanel = Go("LoadScreenPanel", r, false);
            load.LoadingPie = Go("LoadingPie", load.LoadScreenPanel.transform).AddComponent<WMG_Pie_Graph>();
            load.LoadText = Txt(load.LoadScreenPanel.transform, "LoadText", "Loading");
            load.LoadDots = Txt(load.LoadScreenPanel.transform, "LoadDots");
            load.ErrorText = Txt(r, "LoadError");
        }

        // ---- scene 1: the reward-system example ----
        static void Example()
        {
            Go("Loader").AddComponent<Loader>();
            // The SyranexExample script lives on the example panel, and its buttons are given c,
            // the panel's transform, as their parent argument.
            var panel = Go("ExamplePanel", UiRoot("Example Canvas").transform);
            var c = panel.transform;
            var example = panel.AddComponent<SyranexExample>();
            // CoinsText is passed 0 as its text. Only the currency-goal button is also stored on
            // the script; the other example buttons are reached only through their listeners.
            example.CoinsText = Txt(c, "Coins", "0");
            example.AskCurrencyGoalButton = Btn(c, "AskCurrencyGoalButton", example.AskCurrencyGoalQuestion);
            Btn(c, "AskSingleQuestionButton", example.AskSingleQuestion);
            Btn(c, "ResetCoinsButton", example.ResetCoins);
            Btn(c, "OpenShopButton", example.OpenShop);
            Btn(c, "BackToMathlabButton", example.BackToMathlab);
            // GameButton is the one example button without a SyranexExample listener; instead it
            // gets a Btn component whose scene is set to 0.
            Add<Btn>(Btn(c, "GameButton").gameObject, x => x.scene = 0);
            // Learning runs after the example is wired. When a registration already exists from an
            // earlier load, it returns at once and nothing of the learning canvas is rebuilt.
            Learning();
        }
    }
}
