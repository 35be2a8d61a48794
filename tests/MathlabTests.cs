/*
 * Drives the game through the host's scene: it starts and settles the scene, sends typed commands
 * with Commands.Run, polls with the inherited Until and reads the scene's text dump through Show.
 * The UI tests start with NewPlayer. It registers a child through the wizard, and Current then
 * reads that child back from the registration singleton. StatisticManager and QuestionManager read
 * and write the local store directly, which lets the tests seed answers, wait until reports have
 * left and check which players a question records. The last tests call the formula evaluator, the
 * question-text parser, JsonHelper and QuestionManager.GetNextQuestion without the scene, using
 * subtopics built from JSON strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Host;
using Syranex.Core.Entities;
using Syranex.Core.Entities.DTO;
using Syranex.Core.Entities.Questions;
using Syranex.Core.Entities.Statistic;
using Syranex.LearningAPI.BusinessLogicLayer;
using Syranex.LearningAPI.DataLayer;
using Syranex.LearningAPI.Network;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// L4 the Mathlab and L5 the questions with their visual hints, through the host's scene and the backend stand-in; then
// the rules they rest on: the parser's formulas, the question order.
public class MathlabTests : GameDataTest
{


    /// <summary>Starts the game and makes a player through the wizard (skip sign-up, gender, grade, nickname).</summary>
    static Player NewPlayer(string nickname, int grade)
    {
        // The scene is started and settled before any click, and the wizard commands then run in
        // the order its screens appear. The grade is built into the toggle name, so grade 1 sends
        // "click Grade1Toggle".
        Scene.Start();
        Scene.Settle();
        foreach (var line in new[] { "click SkipSignUpButton", "click MaleToggle", "click NextGenderButton", "click Grade" + grade + "Toggle",
                                     "click NextGradeButton", "type NicknameField " + nickname, "click NextNicknameButton" })
            Commands.Run(line);
        // The Mathlab's "Answered: 0" line shows the new player's panel has opened, so the helper
        // returns only after registration has finished.
        Until(() => Show().Contains("Answered: 0"));
        return Current();
    }

    /// <summary>
    /// The player is read again on every call, so after the player is changed later in a test it
    /// returns the new one, not the first.
    /// </summary>
    static Player Current() => SyranexRegistration.INSTANCE.GetUserRegistration().GetPlayer();

    [Fact]
    public void MathlabShowsGradesTopicsFiguresAndStartsASubtopic()
    {
        var player = NewPlayer("James", 1);
        string lab = Show();
        Assert.Contains("ChooseGrade: James' Grade", lab);
        Assert.Contains("MathlabGrade1Toggle [x]", lab);
        Assert.Contains("TopicName: Simple Addition", lab);
        Assert.Contains("TopicName: Simple Subtraction", lab);

        // Twelve answers in the topic, nine right, reach the backend as this player's (another child of the grade listed
        // first); the panel shows them again with three stars, and the other child's stored report stays.
        var stats = new StatisticManager();
        // Indices 0 to 7 go to g1-add10 and 8 to 11 to g1-add20. Answer 1 is given for i below 9,
        // so 9 of 12 are right, which later shows as 75.00%.
        for (int i = 0; i < 12; i++)
            stats.Save(new StatItem { id = "s" + i, playerId = player.id, subtopicId = i < 8 ? "g1-add10" : "g1-add20", questionId = "q" + i, answer = i < 9 ? 1 : 0, grade = 1, date = 1.8e9 });
        // The other child's id comes first in the list. The wait needs both the local statistics
        // to be emptied and the saved flag to be set before the summary is written.
        stats.SendStatAndUpdateQuestions(new List<string> { "kim", player.id }, SyranexMathlab.Instance);
        Until(() => stats.GetStatistic().Count == 0 && PlayerPrefs.GetInt("syranex_statsSaved") == 1);
        // The other child's summary is stored after the send. The check below, that it still holds
        // 5 after the panel refreshes, shows the refresh leaves her report as it is.
        stats.Save(new Summary { id = "kim1", PlayerId = "kim", Grade = 1, QuestionsAnswered = 5 });
        Commands.Run("call SyranexMathlab.ShowMathlabPanel");
        // The wait also needs the downloading text to be hidden, so the refreshed stats are in
        // place before the percentage and the stars are read.
        Until(() => Show().Contains("Answered: 12") && !SyranexMathlab.Instance.DownloadingStatsText.gameObject.activeSelf);
        Assert.Equal(5, stats.GetSummary("kim", 1).QuestionsAnswered);
        Assert.Contains("Percentage: 75.00%", Show());
        var addition = SyranexMathlab.Instance.ContentPanel.GetComponentsInChildren<SyranexTopic>().Single(t => t.Name == "Simple Addition");
        // Each star is found by its child name under the topic. All three are shown, the second is
        // yellow and the third is not, so 75% lights the second star but not the third.
        var stars = new[] { "Star 1", "Star 2", "Star 3" }.Select(n => addition.transform.Find(n).GetComponent<Image>()).ToArray();
        Assert.All(stars, s => Assert.True(s.enabled));
        Assert.Equal(Color.yellow, stars[1].color);
        Assert.NotEqual(Color.yellow, stars[2].color);

        // Choosing grade 2 replaces the topic list, so no grade 1 topic is left in the dump.
        Commands.Run("click MathlabGrade2Toggle");
        Until(() => Show().Contains("TopicName: Place Value"));
        Assert.DoesNotContain("Simple Addition", Show());
        Commands.Run("click MathlabGrade1Toggle");
        // Clicking a topic lists its subtopics together with a back button. The back button
        // returns to the topics and is hidden again.
        Commands.Run("click Simple Addition");
        lab = Show();
        Assert.Contains("TopicName: Add 2 numbers up to 20", lab);
        Assert.Contains("TopicBackButton", lab);
        Commands.Run("click TopicBackButton");
        Assert.Contains("TopicName: Simple Subtraction", Show());
        Assert.DoesNotContain("TopicBackButton", Show());

        Commands.Run("click MathlabMenuButton");
        // Each name builds the three object names, so "Help" gives HelpButton, HelpPanel and
        // CloseHelpButton.
        foreach (var panel in new[] { "Help", "Privacy", "Support" })
        {
            Commands.Run("click " + panel + "Button");
            Assert.Contains("panel " + panel + "Panel", Show());
            Commands.Run("click Close" + panel + "Button");
            Assert.DoesNotContain("panel " + panel + "Panel", Show());
        }
        // The player picker lists the registered child by name.
        Commands.Run("click ChangePlayerButton");
        Assert.Contains("PlayerName: James", Show());
        Commands.Run("click ClosePickPlayerButton");
        Commands.Run("click StatisticsButton");
        Assert.Contains("panel StatisticsPanel", Show());
        Assert.DoesNotContain("panel MathlabPanel", Show());

        // A subtopic: stored as the player's, its questions downloaded, a game started, its first question preloaded.
        Commands.Run("call SyranexMathlab.ShowMathlabPanel");
        Commands.Run("click Simple Subtraction");
        Commands.Run("click Subtract 2 numbers up to 10");
        var questions = new QuestionManager();
        // Both questions may not be stored yet, and the first may have no player list, so the
        // null-conditional chain returns false until the first records this player and the third
        // has been downloaded.
        Until(() => questions.Get<QuestionDTO>("g1-sub10-q1")?.GetPlayerIds?.Contains(player.id) == true && questions.Get<QuestionDTO>("g1-sub10-q3") != null);
        // The chosen subtopic is stored on the player before the game screen opens.
        Assert.Equal("g1-sub10", Current().subtopicId);
        Assert.DoesNotContain("panel MathlabPanel", Show());
        Until(() => Show().Contains("screen GameScreen (current)"));
    }

    [Fact]
    public void QuestionsAskSubquestionsShowTheVisualHintAndReportAnswers()
    {
        var player = NewPlayer("Ann", 1);
        // The content at start holds the subtopic's questions but its last; choosing the subtopic downloads that one.
        var stored = new QuestionManager();
        // Before the subtopic is chosen, its fourth question is absent from the store.
        Assert.Null(stored.Get<QuestionDTO>("g1-add10-q4"));
        Commands.Run("click Simple Addition");
        Commands.Run("click Add 2 numbers up to 10");
        Until(() => stored.Get<QuestionDTO>("g1-add10-q4") != null);
        var stats = new StatisticManager();
        var questions = SyranexQuestions.INSTANCE;
        // The first three questions, one answered wrong: each is marked, reported and then removed locally.
        foreach (var (text, click, marker) in new[] { ("What is 2 + 3?", "Answer3_2", "Answer3_2Correct"), ("What is 4 + 4?", "Answer3_3", "Answer3_1Correct"), ("What is 6 + 3?", "Answer3_3", "Answer3_3Correct") })
        {
            Commands.Run("call SyranexQuestions.AskQuestion false");
            Until(() => Show().Contains("QuestionText: " + text));
            Commands.Run("click " + click);
            Assert.True(GameObject.Find(marker).activeInHierarchy);
            // The loop goes on only when the panel has closed and the local statistics are empty,
            // that is, when the answer has been sent.
            Until(() => !questions.QuestionPanel.activeSelf && stats.GetStatistic().Count == 0);
        }

        // The next subtopic's first question is made one with these subquestions, of another topic (its own hint template).
        var next = stored.Get<QuestionDTO>("g1-add20-q1");
        (next.topic, next.templateid, next.sqList) = ("subtraction", "g1-add10-t2", stored.Get<QuestionDTO>("g1-add10-q4").sqList);
        stored.Save(next);
        Commands.Run("call SyranexQuestions.AskQuestion false");
        Until(() => Show().Contains("SubquestionText: Which sign does this question need?"));
        Assert.Contains("QuestionText: 3 birds sit on a branch and 4 more fly in.", Show());
        // The sign subquestion shows its options as images, and the asserts check them by sprite
        // name.
        Assert.Equal("math_plus", questions.AnswerButtonImg3_1.sprite.name);
        Assert.Equal("math_subtraction", questions.AnswerButtonImg3_2.sprite.name);
        Commands.Run("click Answer3_1"); // the subquestions answered quickly: the main question before its hint's 4 s load
        Until(() => Show().Contains("SubquestionNumber: Question 2"));
        Assert.Contains("SubquestionText: How many birds fly in?", Show());
        Assert.Contains("Answer3_3Text: 4", Show());
        Commands.Run("click Answer3_3");
        // After the second subquestion the main question shows its equation and answer, and the
        // subquestion text is gone.
        Until(() => Show().Contains("Equation: 3 + 4 = ?"));
        string main = Show();
        Assert.Contains("AnswerVH_1Text: 7", main);
        Assert.DoesNotContain("SubquestionText", main);
        // The hint is built as children of VisualHintTarget. For 3 + 4 the answer is 7, so there
        // are seven figures, each named after the Character1 entity and each with a sprite.
        var hint = questions.VisualHintTarget.transform.Cast<Transform>().ToList();
        Assert.True(questions.VisualHintTarget.activeInHierarchy);
        Assert.Equal(7, hint.Count);
        Assert.All(hint, t => Assert.StartsWith("Character1 ", t.name));
        Assert.All(hint, t => Assert.NotNull(t.GetComponent<Image>().sprite));

        Commands.Run("click AnswerVH_1");
        Assert.True(questions.CorrectImageVH_1.activeSelf);
        // After the right answer, the wait needs the panel closed, the answer sent and the player
        // moved to g1-add20, the subtopic of the question just asked. The hint's children are then
        // all removed.
        Until(() => !questions.QuestionPanel.activeSelf && stats.GetStatistic().Count == 0 && Current().subtopicId == "g1-add20");
        Assert.Equal(0, questions.VisualHintTarget.transform.childCount);
        // The backend counted the four answers, three right.
        Commands.Run("call SyranexMathlab.ShowMathlabPanel");
        // Three right of four gives 75.00%.
        Until(() => Show().Contains("Answered: 4"));
        Assert.Contains("Percentage: 75.00%", Show());

        // That question, its subquestions answered as quickly, shows its own hint (coins), not the last question's.
        Commands.Run("call SyranexQuestions.AskQuestion false");
        Until(() => Show().Contains("SubquestionText: Which sign"));
        Commands.Run("click Answer3_1");
        Until(() => Show().Contains("SubquestionText: How many birds fly in?"));
        Commands.Run("click Answer3_3");
        // This question's equation is 9 + 6, and its hint must hold coin figures.
        Until(() => Show().Contains("Equation: 9 + 6 = ?"));
        Assert.Contains(questions.VisualHintTarget.transform.Cast<Transform>(), t => t.name.StartsWith("Coin"));

        // A second player, of grade 2: her statistic has her grade; on grade 1 her answer to Ann's first question marks it for both.
        Commands.Run("click AnswerVH_1");
        Until(() => !questions.QuestionPanel.activeSelf && stats.GetStatistic().Count == 0);
        // The second player is made from the Mathlab menu through the same wizard, with the female
        // toggle and grade 2.
        foreach (var line in new[] { "call SyranexMathlab.ShowMathlabPanel", "click MathlabMenuButton", "click ChangePlayerButton", "click New player", "click FemaleToggle",
                                     "click NextGenderButton", "click Grade2Toggle", "click NextGradeButton", "type NicknameField Bea", "click NextNicknameButton" })
            Commands.Run(line);
        Until(() => Show().Contains("ChooseGrade: Bea's Grade"));
        Commands.Run("call SyranexQuestions.AskQuestion false"); // her own question, not one loaded for Ann
        Until(() => Show().Contains("QuestionText: Which number is greater?"));
        Commands.Run("click Answer2_1");
        Until(() => stats.GetStatistic().Count == 1); // saved, then sent the next frame
        // The single pending statistic carries grade 2, the new player's grade.
        Assert.Equal(2, stats.GetStatistic().Single().grade);
        Until(() => !questions.QuestionPanel.activeSelf && stats.GetStatistic().Count == 0);
        // The new player switches the Mathlab to grade 1 and the same subtopic, so she is asked
        // Ann's first question.
        foreach (var line in new[] { "call SyranexMathlab.ShowMathlabPanel", "click MathlabGrade1Toggle", "click Simple Addition", "click Add 2 numbers up to 10", "call SyranexQuestions.AskQuestion false" })
            Commands.Run(line);
        Until(() => Show().Contains("QuestionText: What is 2 + 3?"));
        Commands.Run("click Answer3_2");
        Until(() => !questions.QuestionPanel.activeSelf && stats.GetStatistic().Count == 0);
        // The question lists both players who answered it, in the order they answered: Ann first,
        // then the current player.
        Assert.Equal(new[] { player.id, Current().id }, stored.Get<QuestionDTO>("g1-add10-q1").AnsweredPlayerIds);
    }

    /// <summary>
    /// Only varVals is filled. ToDictionary throws on a repeated variable name.
    /// </summary>
    static Question Vars(params (string name, string value)[] vars) => new Question { varVals = vars.ToDictionary(v => v.name, v => v.value) };

    [Fact]
    public void ParserAndGetValueEvaluateTemplateFormulas()
    {
        var q = Vars(("X", "7"), ("Y", "3"));
        // The fragment is wrapped as the value of "v" and decoded, so a bare number, string or
        // object can be evaluated. The index argument is what the "index" value reads.
        float Eval(string json, int index = 0) => SyranexVisualHintCreator.GetValue(((Hashtable)Json.JsonDecode("{\"v\":" + json + "}"))["v"], q, index);

        Assert.Equal(12, Eval("12"));
        Assert.Equal(7, Eval("\"X\""));
        Assert.Equal(0, Eval("\"Z\""));
        // 7 + 3 + 1 gives 11, and the minus below folds left: 7 - 3 - 5 gives -1.
        Assert.Equal(11, Eval("{\"+\":[\"X\",\"Y\",1]}"));
        Assert.Equal(-1, Eval("{\"-\":[\"X\",\"Y\",5]}"));
        // 7 * (3 + 3) gives 42, and the division below folds left: 12 / 3 / 2 gives 2.
        Assert.Equal(42, Eval("{\"*\":[\"X\",{\"+\":[\"Y\",3]}]}"));
        Assert.Equal(2, Eval("{\"/\":[12,\"Y\",2]}"));
        Assert.Equal(1, Eval("{\"%\":[\"X\",\"Y\"]}"));
        // With index 2 this is -250 + 2 * 20, which gives -210.
        Assert.Equal(-210, Eval("{\"+\":[-250,{\"*\":[{\"val\":\"index\"},20]}]}", 2));
        Assert.Equal(3, Eval("{\"val\":\"Y\"}"));
        // ABS of 3 - 7 gives 4, SQR of 9 gives 3, and ROUND of 11 / 4, that is 2.75, gives 3.
        Assert.Equal(4, Eval("{\"ABS\":[{\"-\":[\"Y\",\"X\"]}]}"));
        Assert.Equal(3, Eval("{\"SQR\":[9]}"));
        Assert.Equal(-2, Eval("{\"MAX\":[-2,-5]}"));
        Assert.Equal(3, Eval("{\"MIN\":[\"X\",\"Y\",10]}"));
        Assert.Equal(3, Eval("{\"ROUND\":[{\"/\":[11,4]}]}"));
        // The comparison chooses a branch: 7 > 3 picks "true", which gives 1, and 7 = 7 picks
        // "true", which gives 7 + 13 = 20.
        Assert.Equal(1, Eval("{\">\":[{\"values\":[\"X\",\"Y\"],\"true\":1,\"false\":2}]}"));
        Assert.Equal(20, Eval("{\"=\":[{\"values\":[\"X\",7],\"true\":{\"+\":[\"X\",13]},\"false\":0}]}"));
        SyranexParser.SetVarValue(q.varVals, "Y", 2.5f); // a fractional value stored, then read by a formula
        // With Y now 2.5, X + Y gives 9.5.
        Assert.Equal(9.5f, Eval("{\"+\":[\"X\",\"Y\"]}"));

        var settings = ScriptableObject.CreateInstance<SyranexSettings>();
        var one = new List<SyranexSettings.QuestionEntity> { new SyranexSettings.QuestionEntity("Rocko", "") };
        var none = new List<SyranexSettings.QuestionEntity>();
        // One entity is given to the second list and one to the last. The two placeholders are
        // filled with those names and (X) with 7, while (Location2) stays as written because only
        // one location entity is given.
        Assert.Equal("Rocko sees 7 at cave, (Location2)", SyranexParser.ParseQuestionText("(Character1) sees (X) at (Location1), (Location2)", q, settings, none, one, none, none, none,
            new List<SyranexSettings.QuestionEntity> { new SyranexSettings.QuestionEntity("cave", "") }));
    }

    /// <summary>
    /// Covers a list of values, a nullable number, a string dictionary and a nested list of the
    /// same type.
    /// </summary>
    public class Tagged { public List<string> tags; public int? count; public Dictionary<string, string> vars; public List<Tagged> parts; }

    [Fact]
    public void JsonHelperKeepsListsOfValuesNullableNumbersAndNullEntries()
    {
        var helper = new JsonHelper();
        var table = helper.ToHashtable(new Tagged { tags = new List<string> { "a", "b" }, count = 3 });
        Assert.Equal(new ArrayList { "a", "b" }, table["tags"]);
        Assert.Equal(3, table["count"]);
        // The decoded JSON keeps a null dictionary value and a nested object. The tuple below
        // checks all four fields in one assertion.
        var back = helper.Deserialize<Tagged>((Hashtable)Json.JsonDecode("{\"tags\":[\"a\"],\"count\":2,\"vars\":{\"X\":null},\"parts\":[{\"count\":1}]}"));
        Assert.Equal(("a", 2, (string)null, 1), (string.Join(",", back.tags), back.count.Value, back.vars["X"], back.parts[0].count.Value));
        // Two empty objects give two entries, and the typed calls below turn JSON arrays into int
        // and string arrays.
        Assert.Equal(2, helper.Deserialize<List<Tagged>>((ArrayList)Json.JsonDecode("[{},{}]")).Count);
        Assert.Equal(new[] { 1, 2 }, helper.Deserialize((ArrayList)Json.JsonDecode("[1,2]"), typeof(int[])));
        Assert.Equal(new[] { "x" }, helper.Deserialize((ArrayList)Json.JsonDecode("[\"x\"]"), typeof(string[])));
    }

    /// <summary>The curriculum's questions as the client builds them (tag, VHName from topic and vhNum, varVals).</summary>
    static IEnumerable<Question> CurriculumQuestions()
    {
        var curriculum = (Hashtable)Json.JsonDecode(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "curriculum.json")));
        foreach (Hashtable grade in (ArrayList)curriculum["grades"])
            foreach (Hashtable topic in (ArrayList)grade["topics"])
                foreach (Hashtable sub in (ArrayList)topic["subtopics"])
                    foreach (Hashtable q in (ArrayList)sub["questions"])
                    {
                        var template = ((ArrayList)sub["templates"]).Cast<Hashtable>().Single(t => (string)t["id"] == (string)q["templateid"]);
                        yield return new Question
                        {
                            id = (string)q["id"], tag = (string)template["tag"], VHName = ((string)q["topic"] + template["vhNum"]).ToLower(),
                            varVals = ((Hashtable)q["varVals"]).Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => (string)e.Value)
                        };
                    }
    }

    static string SubtopicJson(string id, int grade, string topic, int topicOrder, int order, params string[] questionIds)
    {
        // The JSON is written with single quotes, which are all turned into double quotes at the
        // end. The topic's stOrder orders topics, descriptiveTopic's stOrder orders subtopics
        // inside the topic, and every question points at the one template. For example, ("a2", 1,
        // "A", 1, 2, "qa2") gives a grade 1 subtopic, second in topic A, with one question.
        return ("{'id':'" + id + "','grade':" + grade + ",'questionStyle':'Integrated','language':['en'],'subtopic':{'name':'" + topic + "','stOrder':" + topicOrder +
                "},'descriptiveTopic':{'name':'" + id + "','stOrder':" + order + "},'templates':[{'id':'t-" + id + "','text':'(X)?','vhNum':1,'tag':'distance'}],'qList':[" +
                string.Join(",", questionIds.Select(q => "{'id':'" + q + "','subtopicId':'" + id + "','templateid':'t-" + id + "','sublevel':1,'answer':0,'options':['1','2'],'topic':'addition','mathRep':'','varVals':{'X':'1'}}")) + "]}").Replace('\'', '"');
    }

    [Fact]
    public void QuestionOrderMovesThroughTopicsWrapsAndComesRoundAgain()
    {
        // The data context is pointed at a db folder under the inherited dir before the manager is
        // made.
        DataContext.Instance.Setup(Path.Combine(dir, "db"));
        var manager = new QuestionManager();
        // Topic A holds a1, which has two questions, and a2. Topic B, which is second, holds b1.
        // The grade 2 subtopic c1 is there to check that other grades are left alone.
        foreach (var json in new[] { SubtopicJson("a1", 1, "A", 1, 1, "qa1", "qa1b"), SubtopicJson("a2", 1, "A", 1, 2, "qa2"), SubtopicJson("b1", 1, "B", 2, 1, "qb1"), SubtopicJson("c1", 2, "C", 1, 1, "qc1") })
        {
            var s = new Subtopic();
            s.Init((Hashtable)Json.JsonDecode(json));
            manager.Save(s);
        }

        // A player on the last topic's subtopic wraps to the grade's first subtopic while questions are left there.
        var bo = new Player { id = "bo", Grade = 1, subtopicId = "b1" };
        // The array's elements are evaluated left to right, so qb1 is served first and then the
        // wrap gives qa1.
        Assert.Equal(new[] { "qb1", "qa1" }, new[] { manager.GetNextQuestion(bo, 1).id, manager.GetNextQuestion(bo, 1).id });

        // Without a subtopic: the grade's first, the next one of the topic, the next topic; once every question of the
        // grade was served, they come round again from the first subtopic. Other grades are not touched.
        var ann = new Player { id = "ann", Grade = 1 };
        // Six calls cover all four grade 1 questions and then two more, which start again from a1.
        var served = Enumerable.Range(0, 6).Select(i => manager.GetNextQuestion(ann, 1)).Select(q => q.id + "@" + q.subtopicId).ToArray();
        Assert.Equal(new[] { "qa1@a1", "qa1b@a1", "qa2@a2", "qb1@b1", "qa1@a1", "qa1b@a1" }, served);
        Assert.Equal("a1", manager.Get<Player>("ann").subtopicId);
        Assert.Null(manager.Get<QuestionDTO>("qc1").GetPlayerIds);
        // Ann was served qb1 as well, yet only bo is listed, so the new round clears Ann's marks
        // from the grade's questions.
        Assert.Equal(new[] { "bo" }, manager.Get<QuestionDTO>("qb1").GetPlayerIds);
    }

    [Fact]
    public void ASubtopicChosenAfterLeavingALevelStartsItsGame()
    {
        NewPlayer("James", 1);
        // The waits are fixed game seconds, long enough here for the level to start, the way back
        // to finish and the subtopic's game to load.
        foreach (var line in new[] { "click HomeButton", "click Level1 Play", "wait 4", "click GameBackButton", "wait 1", "click MathlabButton", "wait 2",
                                     "click Simple Addition", "click Add 2 numbers up to 10", "wait 5" })
            Commands.Run(line);
        Assert.Contains("screen GameScreen (current)", Show());
        Assert.Empty(Engine.Exceptions);
        // The game's control arrows must be active, which shows the subtopic really started a
        // level after the earlier level was left.
        Assert.Contains(Engine.SceneObjects(), g => g.name == "Control Arrows" && g.activeInHierarchy);
    }
}
