/*
 * Sends locally stored statistic items to the server and saves the questions it sends back,
 * downloads a player's statistic summary and stores it per grade, and builds subtopic lists merged
 * with stored figures. Uploading starts in SendStatAndUpdateQuestions, which reads the StatItem
 * rows and runs SendStat as a coroutine on the caller; a non-empty reply leads to UpdateQuestions.
 * DownloadSubtopicStatistic is itself a coroutine that parses and saves on a worker thread while
 * polling for it to end. All parts share the inherited _dataContext, and the download also depends
 * on the "syranex_statsSaved" PlayerPrefs flag.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Syranex.LearningAPI.Network;
using Syranex.LearningAPI.Util;
using Syranex.LearningAPI.SyncHelper;
using Syranex.Core.Entities;
using Syranex.Core.Entities.DTO;
using Syranex.Core.Entities.Statistic;
using Syranex.Core.Entities.Questions;

namespace Syranex.LearningAPI.BusinessLogicLayer {
	
	public class StatisticManager : AManager { 

		const string SENDSTAT_URI = "stats/send";

		public StatisticManager()
		{
		}

		/**
		 * Gets the statistic from the client's database and sends that to the Master, 
		 * collects the updated quesionset and saves that
		 */ 
		internal void SendStatAndUpdateQuestions(List<string> playerIds, MonoBehaviour caller) {

			// The list is read before the upload starts, and the same list is later removed, so
			// rows added while the request is in flight are left for the next send.
			List<StatItem> stats = GetStatistic();
			caller.StartCoroutine(SendStat(stats, playerIds));
		}

		IEnumerator SendStat(List<StatItem> statItems, List<string> playerIds) {
                
			// Each item becomes a Hashtable, so the whole list is sent as one JSON array.
			ArrayList statTables = new ArrayList();
			foreach(StatItem item in statItems)
			{
				// Each item is sent under its own player's id; one without an id takes the first
				// id, which then must exist, or indexing throws.
				if (string.IsNullOrEmpty(item.playerId))
					item.playerId = playerIds[0];
				statTables.Add(new JsonHelper().ToHashtable(item));
			}

			WWW www = ExecuteRequest<ArrayList>(SENDSTAT_URI, statTables, false, false);

			// Suspends the coroutine until the request completes.
			yield return www;

			if (www.isDone && string.IsNullOrEmpty(www.error))
			{
				string text = www.text;
				Log.write(text, Log.LOG_TYPE.INFO);
						
				var newSubtopicTables = (ArrayList)Json.JsonDecode(text);

				// Local stat rows are removed only when the server returns at least one subtopic;
				// an empty array leaves them stored, so they are sent again next time.
				if (newSubtopicTables.Count > 0) 
				{
					List<Syranex.Core.Entities.DTO.SubtopicDTO> newSubtopics = newSubtopicTables.ToSubtopicDTOList();

					UpdateQuestions(newSubtopics, statItems, playerIds);
				}
			}
			else
			{
				// On failure nothing is removed, so the same statistics remain for a later send.
				Debug.Log("Problem at url: "+URL_WITH_CONTROLLER+SENDSTAT_URI);

				if(!string.IsNullOrEmpty(www.error))
				{
					Debug.Log(www.error);
				}

				Debug.Log("Response: "+www.text);
			}
		}

		
		internal List<StatItem> GetStatistic() {
                // A null filter is passed through to the data context, and the result is used as
                // the full set of items to send.
                return _dataContext.Get<StatItem>(null);
            }


            private void UpdateQuestions(List<Syranex.Core.Entities.DTO.SubtopicDTO> newSubtopics, List<StatItem> statItems, List<string> playerIds)
			{
				// Deletes exactly the items that were sent, matched by object rather than by
				// query.
				foreach (StatItem statItem in statItems)
				{
					_dataContext.RemoveObject(statItem);
				}


				foreach (var si in newSubtopics)
				{
					foreach(var q in si.qList)
					{
						// Questions arrive nested in their subtopic, so each is given its parent's
						// id before it is stored.
						q.subtopicId = si.id;
						Debug.Log("Saving question "+q.id);
						_dataContext.Save<QuestionDTO>(q, false);
					}
				}

			}

		public IEnumerator DownloadSubtopicStatistic(MonoBehaviour caller, Syranex.Core.Entities.Player player, Text statusText)
		{
			// The request body carries only the player's id.
			var getStats = new GetSubtopicStatisticDTO{playerId=player.id};
			WWW www = ExecuteRequest<Hashtable>("stats/getstat", new JsonHelper().ToHashtable(getStats));

			yield return www;
				
			if (www.isDone && string.IsNullOrEmpty(www.error))
			{
				var wwwText = www.text;
				Log.write(wwwText, Log.LOG_TYPE.INFO);
				
				// Read on the main thread before the worker starts. When it is 1, this player's old
				// Summary and SubtopicStatistic rows of each grade are deleted before the new ones
				// are saved. On the first download nothing is deleted.
				int syranexStatsSaved = PlayerPrefs.GetInt("syranex_statsSaved");
				
				bool savedOk = true;
				// Parsing and database writes run off the main thread so frames keep rendering;
				// the coroutine below polls until the thread ends.
				var thread = new System.Threading.Thread(() =>
                {
                    System.Threading.Thread.CurrentThread.IsBackground = true;

                    try
                    {
						var summaryTable = Json.JsonDecode(wwwText) as Hashtable;
						var summaryDTO = new StatisticSummaryDTO();
						summaryDTO.Init(summaryTable);
	                    if (summaryDTO != null)
	                    {
							foreach(var gradeStats in summaryDTO.Summary)
							{
								int grade = gradeStats.Grade;
								
								if (syranexStatsSaved == 1)
								{
									var summary = _dataContext.Get<Summary>(x => x.Grade == grade && x.PlayerId == player.id);
									foreach(var s in summary)
									{
										_dataContext.RemoveObject(s);
									}
								}
								
								// One Summary per grade: each time series is filtered to that
								// grade, so with entries for grades 3 and 4, grade 3's Summary
								// holds only grade-3 Weekly, Monthly, Quarterly and Style entries.
								// A null series stays null.
								var sum = new Summary {
									Grade = gradeStats.Grade,
									QuestionsAnswered=gradeStats.AnswersCount, 
									CorrectPercent=gradeStats.CorrectAnswersPercent, 
									PlayerId=player.id,
									id=System.Guid.NewGuid().ToString(),
									Monthly = summaryDTO.Monthly == null ? null : summaryDTO.Monthly.Where(x=>x.Grade==grade).ToArray(),
									Weekly = summaryDTO.Weekly == null ? null : summaryDTO.Weekly.Where(x=>x.Grade==grade).ToArray(),
									Quarterly = summaryDTO.Quarterly == null ? null : summaryDTO.Quarterly.Where(x=>x.Grade==grade).ToArray(),
									Style = summaryDTO.Style == null ? null : summaryDTO.Style.Where(x=>x.Grade==grade).ToArray(),
									Subtopics = summaryDTO.Subtopics.Where(x=>x.Grade==grade).ToArray()
								};
								
								_dataContext.Save<Summary>(sum, true);

								// Topic figures and subtopic figures are both stored as
								// SubtopicStatistic rows, so the deletion above removes both kinds
								// together on the next download.
								var topics = summaryDTO.Topics.Where(x=>x.Grade==grade).ToArray();
								if (syranexStatsSaved == 1)
								{
									var st = _dataContext.Get<SubtopicStatistic>(x=>x.Grade==grade && x.PlayerId==player.id);
									foreach(var s in st)
									{
										_dataContext.RemoveObject(s);
									}
								}
								foreach(var subT in topics)
								{	
									// A new GUID is used for each row, so every download inserts
									// rows instead of updating old ones.
									var stats = new SubtopicStatistic { CorrectAnswersPercent=subT.CorrectAnswersPercent, AnswersCount= subT.AnswersCount, Grade = subT.Grade, Name = subT.Name, PlayerId = subT.PlayerId, id=System.Guid.NewGuid().ToString() };
									
									_dataContext.Save<SubtopicStatistic>(stats, false);
								}
								foreach(var subT in sum.Subtopics)
								{	
									var stats = new SubtopicStatistic { CorrectAnswersPercent=subT.CorrectAnswersPercent, AnswersCount= subT.AnswersCount, Grade = subT.Grade, Name = subT.Name, PlayerId = subT.PlayerId, id=System.Guid.NewGuid().ToString() };
									
									_dataContext.Save<SubtopicStatistic>(stats, true);
								}
							}
	                    }
					}
                    catch (Exception ex) {
                        savedOk = false;
						Debug.LogError("Error in DownloadSubtopicStatistic: " + ex.Message + " with stack trace: " + ex.StackTrace);
                    }
                });
                thread.Start();

                if (thread != null)
                {
                    // Checks every 0.2 seconds; savedOk is written by the worker and read only
                    // after it has ended.
                    while (thread.IsAlive)
                    {
                        yield return new WaitForSeconds(0.2f);
                    }
                    if (savedOk)
                    {
                        // The flag is set only after a save without exceptions, so deletion of old
                        // rows begins with the download after the first successful one.
                        PlayerPrefs.SetInt("syranex_statsSaved", 1);
						statusText.gameObject.SetActive(false);
					}
                    else
                    {
                        statusText.text = "Failed to update reports";
					}
                }
			}
			else
			{
				// If the request reports neither completion nor an error, the status text is left
				// unchanged.
				if (www.isDone && !string.IsNullOrEmpty(www.error))
				{
					statusText.text = "Failed to update reports";
					Debug.Log("Could not update stats: "+www.error);
				}
            }
		}
		
		public List<SubtopicStatistic> GetMainSubTopicNames(int grade, Syranex.Core.Entities.Player player, bool includeStats)
		{
			// Produces one entry per distinct main subtopic name for the grade; no counts are set
			// yet.
			var subs = _dataContext.Get<Subtopic>(x=>x.grade == grade).Select(x=>x.subtopic.name).Distinct().Select(x=> new SubtopicStatistic { Name=x, Grade = grade, PlayerId = player.id }).ToList();
			if (includeStats)
			{
				var stats = _dataContext.Get<SubtopicStatistic>(x=>x.PlayerId==player.id).ToList();
				foreach(var s in subs)
				{
					string sName = s.Name;
					int sGrade = s.Grade;
					// Stored figures are matched by name and grade only, and just the first match
					// is used if several rows share them.
					var foundStats = stats.FirstOrDefault(x=>x.Name == sName && x.Grade == sGrade);
					if (foundStats != null)
					{
						s.AnswersCount = foundStats.AnswersCount;
						s.CorrectAnswersPercent = foundStats.CorrectAnswersPercent;
					}
				}
			}
			return subs; 
		}
		
		public List<SubtopicStatistic> GetSubTopicNames(int grade, string mainSubTopicName, Syranex.Core.Entities.Player player, bool includeStats)
		{
			// Lists the descriptive topics under one main subtopic in stOrder order, carrying the
			// Subtopic's id.
			var subs = _dataContext.Get<Subtopic>(x=>x.subtopic.name == mainSubTopicName && x.grade == grade).OrderBy(x=>x.descriptiveTopic.stOrder).Select(x=>new SubtopicStatistic { Name = x.descriptiveTopic.name, Grade=grade, PlayerId=player.id, Id = x.id}).ToList();
			if (includeStats)
			{
				var stats = _dataContext.Get<SubtopicStatistic>(x=>x.PlayerId==player.id).ToList();
				foreach(var s in subs)
				{
					string sName = s.Name;
					int sGrade = s.Grade;
					// Same name-and-grade lookup as for main subtopics, so a topic with the same
					// name as a main subtopic in that grade gets the same figures.
					var foundStats = stats.FirstOrDefault(x=>x.Name == sName && x.Grade == sGrade);
					if (foundStats != null)
					{
						s.AnswersCount = foundStats.AnswersCount;
						s.CorrectAnswersPercent = foundStats.CorrectAnswersPercent;
					}
				}
			}
			return subs;
		}
		
		public Summary GetSummary(string playerId, int grade)
		{
			// FirstOrDefault takes the first returned row for this player and grade.
			var summary = _dataContext.Get<Summary>(x=>x.PlayerId == playerId && x.Grade==grade, 0, 1).FirstOrDefault();
            if (summary == null)
            {
                // An empty Summary is returned rather than null, so callers can read it without a
                // null check.
                return new Summary();
            }
            else
                return summary;
		}
	}
}
