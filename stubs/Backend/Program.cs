// Stand-in for the learning backend server that the learning client (001_SyranexLearningAPI) posts to.
// Plain: an HttpListener on http://127.0.0.1:<port>/, POST with JSON in and out, every endpoint the client calls;
// accounts, players and received answers live in memory (gone when it stops); content comes from curriculum.json.
// Start: dotnet run --project stubs/Backend -- 5080   then SYRANEX_BACKEND_URL=http://127.0.0.1:5080
// Requests are matched on the ending of their path, so a base URL with any path prefix works as well.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

static class Program
{
    // The statistics upload (the client's StatisticManager.SENDSTAT_URI).
    const string SendStatUri = "stats/send";

    class Account { public string Id, Email, Password, Language; public bool Anonymous; }
    class Kid { public string Id, UserId, Nickname, Gender, SubtopicId, Language; public int Grade; }
    class Answer { public string PlayerId, SubtopicId, QuestionId; public DateTime Date; public int Grade; public bool Correct; }
    class Sub { public string Id, Name, Topic, Style; public int Grade; public JsonObject Reply; public List<JsonObject> Questions = new(); }

    static readonly List<Account> accounts = new();
    static readonly List<Kid> kids = new();
    static readonly Dictionary<string, Answer> answers = new(); // by the stat item's id, so a re-sent item counts once
    static readonly List<Sub> subs = new();

    // Replies keep +, <, > and letters as they are rather than as \u escapes.
    static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    class Fail : Exception { public int Status; public Fail(int status, string message) : base(message) { Status = status; } }

    static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: dotnet run --project stubs/Backend -- <port>");
            return 2;
        }
        LoadCurriculum(Path.Combine(AppContext.BaseDirectory, "curriculum.json"));
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"learning backend stand-in listening on http://127.0.0.1:{port}/ ({subs.Count} subtopics)");
        while (true)
        {
            var ctx = listener.GetContext();
            int status = 200;
            JsonNode reply;
            try
            {
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JsonNode request = JsonNode.Parse(body, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
                reply = Route(ctx.Request.Url.AbsolutePath.TrimEnd('/'), request);
            }
            catch (Fail f) { status = f.Status; reply = new JsonObject { ["Message"] = f.Message }; }
            catch (Exception e) { status = 500; reply = new JsonObject { ["Message"] = e.Message }; }
            Console.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} -> {status}");
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString(Plain));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes);
            ctx.Response.Close();
        }
    }

    static JsonNode Route(string path, JsonNode req)
    {
        bool Is(string action) => path.EndsWith("/" + action, StringComparison.OrdinalIgnoreCase);
        if (Is(SendStatUri)) return SendStat((JsonArray)req);
        var o = (JsonObject)req;
        if (Is("user/login")) return Login(o);
        if (Is("user/addplayer")) return AddPlayer(o);
        if (Is("user/updateplayer")) return UpdatePlayer(o);
        if (Is("user/updateuser")) return UpdateUser(o);
        if (Is("user/reset")) return Reset(o);
        if (Is("user")) return CreateUser(o);
        if (Is("question/getsubtopic")) return GetSubtopic(o);
        if (Is("question")) return Content(o);
        if (Is("stats/getstat")) return GetStat(o);
        throw new Fail(404, "Unknown endpoint " + path);
    }

    // ---- request field helpers: the client's encoder may send numbers as text or text as numbers
    static string Str(JsonObject o, string name) => o[name] is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;
    static string Need(JsonObject o, string name) => string.IsNullOrEmpty(Str(o, name)) ? throw new Fail(400, $"Missing {name}") : Str(o, name);
    static int Int(JsonObject o, string name) => double.TryParse(Str(o, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0;
    static double Num(JsonObject o, string name) => double.TryParse(Str(o, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
    static string NewId() => Guid.NewGuid().ToString("N");

    // ---- accounts and players
    static Account ByEmail(string email) => accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

    static JsonNode CreateUser(JsonObject o)
    {
        string email = Need(o, "email"), password = Need(o, "password");
        if (ByEmail(email) != null) throw new Fail(409, "This email is already registered");
        var a = new Account { Id = NewId(), Email = email, Password = password, Language = Str(o, "language") };
        accounts.Add(a);
        return new JsonObject { ["Id"] = a.Id };
    }

    static JsonNode Login(JsonObject o)
    {
        string email = Need(o, "email"), password = Need(o, "password");
        var a = ByEmail(email);
        if (a == null && Int(o, "skip") == 1)
            accounts.Add(a = new Account { Id = NewId(), Email = email, Password = password, Language = Str(o, "language"), Anonymous = true });
        if (a == null || a.Password != password) throw new Fail(401, "Wrong email or password");
        var names = new JsonArray();
        foreach (var k in kids.Where(k => k.UserId == a.Id))
            names.Add(new JsonObject { ["Id"] = k.Id, ["Nickname"] = k.Nickname, ["Gender"] = k.Gender, ["Grade"] = k.Grade });
        return new JsonObject { ["UserId"] = a.Id, ["Message"] = "Logged in", ["UserNames"] = names };
    }

    static JsonNode UpdateUser(JsonObject o)
    {
        string id = Need(o, "id"), email = Need(o, "email"), password = Need(o, "password");
        var a = accounts.FirstOrDefault(x => x.Id == id) ?? throw new Fail(404, "Account not found");
        var other = ByEmail(email);
        if (other != null && other != a) throw new Fail(409, "This email is already registered");
        a.Email = email; a.Password = password; a.Anonymous = false;
        if (Str(o, "language") != null) a.Language = Str(o, "language");
        return new JsonObject { ["Id"] = a.Id, ["Message"] = "Account updated" };
    }

    static JsonNode Reset(JsonObject o)
    {
        var a = ByEmail(Need(o, "Email"));
        if (a == null || a.Anonymous) throw new Fail(404, "No account with this email");
        return new JsonObject { ["Message"] = "A password reset email was sent to " + a.Email };
    }

    static JsonNode AddPlayer(JsonObject o)
    {
        string userId = Need(o, "userId");
        if (!accounts.Any(a => a.Id == userId)) throw new Fail(404, "Account not found");
        var k = new Kid { Id = NewId(), UserId = userId, Nickname = Need(o, "username"), Gender = Str(o, "gender") ?? "unknown", Grade = Int(o, "grade"), Language = Str(o, "language") };
        kids.Add(k);
        return new JsonObject { ["PlayerId"] = k.Id };
    }

    static JsonNode UpdatePlayer(JsonObject o)
    {
        string id = Need(o, "playerId");
        var k = kids.FirstOrDefault(x => x.Id == id) ?? throw new Fail(404, "Player not found");
        if (Str(o, "userId") != null && Str(o, "userId") != k.UserId) throw new Fail(403, "Player belongs to another account");
        if (!string.IsNullOrEmpty(Str(o, "username"))) k.Nickname = Str(o, "username");
        if (!string.IsNullOrEmpty(Str(o, "gender"))) k.Gender = Str(o, "gender");
        if (Int(o, "grade") > 0) k.Grade = Int(o, "grade");
        if (!string.IsNullOrEmpty(Str(o, "defaultSubtopicId"))) k.SubtopicId = Str(o, "defaultSubtopicId");
        if (Str(o, "language") != null) k.Language = Str(o, "language");
        return new JsonObject { ["PlayerId"] = k.Id, ["Message"] = "Player updated" };
    }

    // ---- content
    static void LoadCurriculum(string file)
    {
        var root = JsonNode.Parse(File.ReadAllText(file));
        foreach (var g in root["grades"].AsArray())
        {
            int grade = (int)g["grade"];
            int topicOrder = 0;
            foreach (var t in g["topics"].AsArray())
            {
                string topic = (string)t["name"];
                topicOrder++;
                int subOrder = 0;
                foreach (var s in t["subtopics"].AsArray())
                {
                    subOrder++;
                    var sub = new Sub { Id = (string)s["id"], Name = (string)s["name"], Topic = topic, Style = (string)s["style"], Grade = grade };
                    foreach (var q in s["questions"].AsArray())
                    {
                        var qo = q.DeepClone().AsObject();
                        qo["subtopicId"] = sub.Id;
                        sub.Questions.Add(qo);
                    }
                    sub.Reply = new JsonObject
                    {
                        ["id"] = sub.Id,
                        ["topic"] = topic,
                        ["subtopic"] = new JsonObject { ["name"] = topic, ["stOrder"] = topicOrder },
                        ["descriptiveTopic"] = new JsonObject { ["name"] = sub.Name, ["stOrder"] = subOrder },
                        ["grade"] = grade,
                        ["questionStyle"] = sub.Style,
                        ["language"] = s["language"].DeepClone(),
                        ["templates"] = s["templates"].DeepClone(),
                    };
                    subs.Add(sub);
                }
            }
        }
    }

    static JsonArray Questions(IEnumerable<JsonObject> qs) => new JsonArray(qs.Select(q => (JsonNode)q.DeepClone()).ToArray());

    static JsonNode Content(JsonObject o)
    {
        // Subtopics offered in the asked language.
        string lang = Str(o, "language");
        var arr = new JsonArray();
        foreach (var s in subs.Where(s => s.Reply["language"].AsArray().Any(x => (string)x == lang)))
        {
            var r = s.Reply.DeepClone().AsObject();
            r["qList"] = Questions(s.Questions.SkipLast(1)); // the rest comes with question/getsubtopic
            arr.Add(r);
        }
        return new JsonObject { ["Integrated"] = arr };
    }

    static JsonNode GetSubtopic(JsonObject o)
    {
        string id = Need(o, "subtopicId");
        var s = subs.FirstOrDefault(x => x.Id == id) ?? throw new Fail(404, "Subtopic not found");
        var have = new HashSet<string>();
        if (o["questionIds"] is JsonArray ids)
            foreach (var n in ids)
                have.Add(n is JsonObject io ? Str(io, "id") : n is JsonValue v ? (v.TryGetValue(out string str) ? str : v.ToJsonString()) : null);
        return new JsonObject { ["qList"] = Questions(s.Questions.Where(q => !have.Contains((string)q["id"]))) };
    }

    // ---- statistics
    static JsonNode SendStat(JsonArray items)
    {
        var touched = new List<(string player, string subtopic)>();
        foreach (var n in items)
        {
            var o = (JsonObject)n;
            string id = Need(o, "id"), player = Need(o, "playerId"), subtopic = Need(o, "subtopicId");
            var sub = subs.FirstOrDefault(x => x.Id == subtopic);
            answers.TryAdd(id, new Answer
            {
                PlayerId = player,
                SubtopicId = subtopic,
                QuestionId = Str(o, "questionId"),
                Date = DateTime.UnixEpoch.AddSeconds(Num(o, "date")),
                Grade = sub != null ? sub.Grade : Int(o, "grade"),
                Correct = Int(o, "answer") == 1,
            });
            if (!touched.Contains((player, subtopic))) touched.Add((player, subtopic));
        }
        // For each subtopic answered, the questions of it that this player has not answered yet (maybe none: the
        // reply still accepts the upload, and the client then removes its sent answers).
        var reply = new JsonArray();
        foreach (var (player, subtopic) in touched)
        {
            var sub = subs.FirstOrDefault(x => x.Id == subtopic);
            if (sub == null) continue;
            var done = answers.Values.Where(a => a.PlayerId == player).Select(a => a.QuestionId).ToHashSet();
            var fresh = sub.Questions.Where(q => !done.Contains((string)q["id"])).ToList();
            reply.Add(new JsonObject { ["id"] = sub.Id, ["qList"] = Questions(fresh) });
        }
        return reply;
    }

    static double Percent(IEnumerable<Answer> list)
    {
        int n = list.Count();
        return n == 0 ? 0 : Math.Round(100.0 * list.Count(a => a.Correct) / n, 1);
    }

    static JsonObject Bucket(string player, int grade, IEnumerable<Answer> list, int? number = null)
    {
        var o = new JsonObject { ["PlayerId"] = player, ["Grade"] = grade, ["AnswersCount"] = list.Count(), ["CorrectAnswersPercent"] = Percent(list) };
        if (number != null) o["Number"] = number;
        return o;
    }

    static JsonNode GetStat(JsonObject o)
    {
        string player = Need(o, "playerId");
        var mine = answers.Values.Where(a => a.PlayerId == player).ToList();
        var summary = new JsonArray(); var weekly = new JsonArray(); var monthly = new JsonArray(); var quarterly = new JsonArray();
        var subtopics = new JsonArray(); var topics = new JsonArray(); var style = new JsonArray();
        DateTime Week(DateTime d) => d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7));
        DateTime Month(DateTime d) => new DateTime(d.Year, d.Month, 1);
        DateTime Quarter(DateTime d) => new DateTime(d.Year, (d.Month - 1) / 3 * 3 + 1, 1);
        foreach (int grade in mine.Select(a => a.Grade).Distinct().OrderBy(g => g))
        {
            var g = mine.Where(a => a.Grade == grade).ToList();
            summary.Add(Bucket(player, grade, g));
            // The last periods up to 12, oldest first, from the first answered one to now; Number is the
            // calendar number of the period (ISO week, month, quarter).
            void Periods(JsonArray into, Func<DateTime, DateTime> start, Func<DateTime, DateTime> next, Func<DateTime, int> number)
            {
                var last = start(new[] { DateTime.UtcNow, g.Max(a => a.Date) }.Max());
                var from = start(g.Min(a => a.Date));
                var list = new List<DateTime>();
                for (var p = from; p <= last; p = next(p)) list.Add(p);
                foreach (var p in list.Skip(Math.Max(0, list.Count - 12)))
                    into.Add(Bucket(player, grade, g.Where(a => start(a.Date) == p), number(p)));
            }
            Periods(weekly, Week, d => d.AddDays(7), d => ISOWeek.GetWeekOfYear(d));
            Periods(monthly, Month, d => d.AddMonths(1), d => d.Month);
            Periods(quarterly, Quarter, d => d.AddMonths(3), d => (d.Month - 1) / 3 + 1);
            // Groups by subtopic, topic and question style, each beside the grade's result of all players.
            var known = g.Where(a => subs.Any(s => s.Id == a.SubtopicId)).ToList();
            void Groups(JsonArray into, Func<Sub, string> key)
            {
                string Key(Answer a) => key(subs.First(s => s.Id == a.SubtopicId));
                foreach (var grp in known.GroupBy(Key))
                {
                    var b = Bucket(player, grade, grp);
                    b["Name"] = grp.Key;
                    b["GradeAnswersPercent"] = Percent(answers.Values.Where(a => a.Grade == grade && subs.Any(s => s.Id == a.SubtopicId) && Key(a) == grp.Key));
                    into.Add(b);
                }
            }
            Groups(subtopics, s => s.Name);
            Groups(topics, s => s.Topic);
            Groups(style, s => s.Style);
        }
        return new JsonObject
        {
            ["PlayerId"] = player, ["Summary"] = summary, ["Weekly"] = weekly, ["Monthly"] = monthly, ["Quarterly"] = quarterly,
            ["Subtopics"] = subtopics, ["Topics"] = topics, ["Style"] = style,
        };
    }
}
