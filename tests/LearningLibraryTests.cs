using System;
using System.Collections;
using System.IO;
using System.Linq;
using Sqo;
using Sqo.Exceptions;
using Syranex.Core.Entities;
using Syranex.Core.Entities.DTO;
using Syranex.Core.Entities.Questions;
using Syranex.LearningAPI.BusinessLogicLayer;
using Syranex.LearningAPI.Network;
using Syranex.LearningAPI.SyncHelper;
using Syranex.LearningAPI.UI;
using UnityEngine;
using Xunit;

// The learning library's rules: its JSON, its local database, and the order in which it serves questions.
public class LearningLibraryTests : GameDataTest
{
    // A reply as the backend's "question" action sends it: two subtopics of one topic, the second question multi-part.
    static readonly string Reply = (@"{'Integrated':[
        {'id':'s1','grade':1,'questionStyle':'plain','language':['en','de'],'subtopic':{'name':'Adding','stOrder':1},'descriptiveTopic':{'name':'To 10','stOrder':1},
         'templates':[{'id':'t1','text':'{a} + {b} = ?','vhNum':1,'tag':'add'},{'id':'t2','text':'Two steps','vhNum':1,'sqtext':['first \""step\""','second']}],
         'qList':[" + Q("q1", "s1", "t1", 1, "") + "," + Q("q2", "s1", "t2", 0, ",'sqList':[{'sqnum':1,'sqtype':0,'answer':2,'options':['1','2']},{'sqnum':2,'sqtype':0,'answer':0,'options':['3','4']}]") + @"]},
        {'id':'s2','grade':1,'questionStyle':'plain','language':['en'],'subtopic':{'name':'Adding','stOrder':1},'descriptiveTopic':{'name':'To 20','stOrder':2},
         'templates':[{'id':'t3','text':'{a} + {b} = ?','vhNum':2,'tag':'add'}],
         'qList':[" + Q("q3", "s2", "t3", 2, "") + @"]}]}").Replace('\'', '"');

    static string Q(string id, string subtopic, string template, int answer, string extra)
    {
        return "{'id':'" + id + "','subtopicId':'" + subtopic + "','templateid':'" + template + "','sublevel':1,'answer':" + answer +
               ",'options':['2','3','4.5'],'topic':'Add','mathRep':'x','varVals':{'a':'1','b':'2'}" + extra + "}";
    }

    public LearningLibraryTests()
    {
        Engine.Reset();
    }

    static Subtopic[] Subtopics(Hashtable reply)
    {
        return ((ArrayList)reply["Integrated"]).Cast<Hashtable>().Select(h => { var s = new Subtopic(); s.Init(h); return s; }).ToArray();
    }

    [Fact]
    public void ServerReplyDecodesIntoEntitiesAndSurvivesEncodeDecode()
    {
        var reply = (Hashtable)Json.JsonDecode(Reply);
        Assert.IsType<float>(((Hashtable)((ArrayList)reply["Integrated"])[0])["grade"]);

        var again = Subtopics((Hashtable)Json.JsonDecode(Json.JsonEncode(reply)));
        foreach (var s in new[] { Subtopics(reply), again })
        {
            Assert.Equal(new[] { "s1", "s2" }, s.Select(x => x.id));
            Assert.Equal(new[] { "en", "de" }, s[0].language);
            Assert.Equal(2, s[1].descriptiveTopic.stOrder);
            Assert.Equal(new[] { "first \"step\"", "second" }, s[0].templates[1].sqtext);
            var q2 = s[0].qList[1];
            Assert.Equal(new[] { "2", "3", "4.5" }, q2.options);
            Assert.Equal("2", q2.varVals["b"]);
            Assert.Equal(new[] { 2, 0 }, q2.sqList.Select(x => x.answer));
        }

        var dtos = ((ArrayList)Json.JsonDecode("[{\"id\":\"s1\",\"qList\":[" + Q("q9", "s1", "t1", 3, "").Replace('\'', '"') + "]}]")).ToSubtopicDTOList();
        Assert.Equal("q9", dtos.Single().qList.Single().id);
        Assert.Equal("{\"a\":[1.5,-2,true,null,\"\\u0001\\\\\\n\"]}", Json.JsonEncode(new Hashtable { { "a", new object[] { 1.5, -2, true, null, "\u0001\\\n" } } }));
        Assert.Null(Json.JsonDecode("<html>error</html>"));
    }

    [Fact]
    public void DatabaseKeepsIdsUniqueAndPersistsAcrossInstances()
    {
        using (var db = new Siaqodb(dir))
        {
            db.StoreObject(new Player { id = "p1", Nickname = "Ann", Grade = 1 });
            Assert.Throws<UniqueConstraintException>(() => db.StoreObject(new Player { id = "p1" }));
            Assert.True(db.UpdateObjectBy("id", new Player { id = "p1", Nickname = "Bo", Grade = 2 }));
            db.StoreObject(new Player { id = "p2" });
            Assert.True(db.DeleteObjectBy("id", new Player { id = "p2" }));
            foreach (var s in Subtopics((Hashtable)Json.JsonDecode(Reply)))
                db.StoreObject(s);
        }
        using (var db = new Siaqodb(dir))
        {
            var p = db.Query<Player>().Single();
            Assert.Equal("Bo", p.Nickname);
            Assert.Equal(2, p.Grade);
            Assert.Equal(new[] { "q1", "q2" }, db.Query<QuestionDTO>().Where(x => x.subtopicId == "s1").Select(x => x.id));
            Assert.Equal(3, db.LoadAll<Template>().Count);
            Assert.Equal(1, db.DeleteObjectBy<Player>(new System.Collections.Generic.Dictionary<string, object> { { "Grade", 2 } }));
        }
    }

    [Fact]
    public void QuestionManagerServesUnservedQuestionsThenMovesToNextSubtopic()
    {
        using (var db = new Siaqodb(dir))
            foreach (var s in Subtopics((Hashtable)Json.JsonDecode(Reply)))
                db.StoreObject(s);

        var registration = new GameObject("registration").AddComponent<UserRegistration>();
        registration.Setup(dir, "account", "password");
        var manager = new QuestionManager();
        var ann = new Player { id = "ann", Grade = 1 };

        var q1 = manager.GetNextQuestion(ann, 1);
        Assert.Equal("q1", q1.id);
        Assert.Equal("s1", ann.subtopicId);
        Assert.Equal("add1", q1.VHName);
        var q2 = manager.GetNextQuestion(ann, 1);
        Assert.Equal(new[] { "first \"step\"", "second" }, q2.sqList.Select(x => x.sqtext));
        Assert.Equal("q3", manager.GetNextQuestion(ann, 1).id);
        Assert.Equal("s2", ann.subtopicId);
        Assert.Equal("q1", manager.GetNextQuestion(new Player { id = "bo", Grade = 1 }, 1).id);

        manager.UpdateQuestion(q1, ann);
        manager.SaveQuestions(("{'qList':[" + Q("q4", "s2", "t3", 5, "") + "]}").Replace('\'', '"'));

        registration.Setup(dir, "account", "password");
        var stored = manager.Get<QuestionDTO>("q1");
        Assert.Equal(new[] { "ann" }, stored.AnsweredPlayerIds);
        Assert.Equal(new[] { "ann", "bo" }, stored.GetPlayerIds);
        Assert.Equal("s2", manager.Get<Player>("ann").subtopicId);
        Assert.Equal("q4", manager.GetNextQuestion(ann, 1).id);
    }
}
