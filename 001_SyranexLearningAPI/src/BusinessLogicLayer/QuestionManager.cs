/*
 * Keeps each player moving through the stored questions of a grade and downloads the question data
 * for it. GetNextQuestion reads the player's subtopicId, gives out the first question not yet
 * marked for that player, and marks it in ConstructFromDTO. When a subtopic has nothing left,
 * MoveToNextSubtopic saves a new subtopicId on the player and the lookup runs again. DownLoad
 * starts the SaveSubtopics coroutine, which saves subtopics and records its progress in the
 * "syranex_baseSaved" PlayerPref. DownloadQuestions and SaveQuestions fetch and store a subtopic's
 * questions, and the caller passes the finished request's text from one to the other.
 */
using Syranex.Core.Entities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Syranex.Core.Entities.DTO;
using Syranex.LearningAPI.Network;
using Syranex.LearningAPI.Util;
using Syranex.Core.Entities.Questions;
using Syranex.Core;

namespace Syranex.LearningAPI.BusinessLogicLayer
{
    /// <summary>
    /// Purpose: Serves questions to players, moves them through subtopics and downloads question data.
    ///
    /// </summary>
    public class QuestionManager : AManager
    {
        public QuestionManager()
        {
        }

		/// <summary>
		/// Returns null when the player has no subtopicId or when no stored subtopic has that id;
		/// otherwise it returns the first match.
		/// </summary>
		public Subtopic GetCurrentSubtopic(Player p)
		{
			if(!string.IsNullOrEmpty(p.subtopicId)){
				var subtopics = _dataContext.Get<Subtopic>(x=>x.id == p.subtopicId);
				if(subtopics.Count > 0)
					return _dataContext.Get<Subtopic>(x=>x.id == p.subtopicId)[0];
			}
			return null;
		}

		public Question GetNextQuestion(Player player, int grade)
		{
			// A player with no subtopic yet is placed on whichever subtopic of the grade the store
			// returns first. That choice is saved on the player before any question is looked up.
			if (string.IsNullOrEmpty(player.subtopicId)) {
				var firstSubtopic = _dataContext.Get<Subtopic>(x=>x.grade == grade).FirstOrDefault();
				Log.write (firstSubtopic.subtopic.stOrder.ToString(), Log.LOG_TYPE.INFO);
				SetPlayerSubtopic(player, firstSubtopic.id);
			}

			var selectedQA = _dataContext.Get<QuestionDTO>(x=>x.subtopicId == player.subtopicId);

			QuestionDTO selectedQuestion = null;

			var playerId = player.id;

			// Picks the first stored question this player has not yet been served; serving marks
			// it in ConstructFromDTO, so each question is given to a player once a round.
			for (int i = 0; i < selectedQA.Count; i++) {
				var nextQA = selectedQA[i];
				if (nextQA.GetPlayerIds == null || !nextQA.GetPlayerIds.Contains (playerId)) {
					selectedQuestion = nextQA;
					break;
				}
			}

			// ConstructFromDTO adds the player's id to the chosen question and saves it, so the
			// next call moves past this question.
			if (selectedQuestion != null) {
				return ConstructFromDTO(player, selectedQuestion);
			}
			else {
				// no more questions on this subtopic
				var currentSubtopic = _dataContext.Get<Subtopic> (x => x.id == player.subtopicId).FirstOrDefault();
				// Once every stored question of the grade was served to this player, they come round again.
				var gradeIds = _dataContext.Get<Subtopic> (x => x.grade == grade).Select (x => x.id).ToList ();
				// Counts every stored question across all subtopics of the grade, not just the
				// current subtopic. The reset below runs only when the player is marked on all of
				// them. Otherwise the player just moves on and keeps their marks.
				var gradeQA = _dataContext.Get<QuestionDTO> (x => gradeIds.Contains (x.subtopicId));
				if (gradeQA.All (x => x.GetPlayerIds != null && x.GetPlayerIds.Contains (playerId)))
					foreach (var q in gradeQA) { q.GetPlayerIds.Remove (playerId); _dataContext.Save (q); }
				MoveToNextSubtopic (player, grade, currentSubtopic);

				// Recurses after switching subtopic.
				return 	GetNextQuestion(player, grade);
			}
		}

        /// <summary>
        /// Updates the question by setting the answered player id.
        /// </summary>
        /// <param name="uiquestion"></param>
        /// <param name="player"></param>
        public void UpdateQuestion (Question uiquestion, Player player)
		{
            // Looks the stored question up by the id carried on the question that was given out.
            var question = _dataContext.Get<QuestionDTO> (x => x.id == uiquestion.id).FirstOrDefault ();
            // Each player who answers is added once to AnsweredPlayerIds.
            if (question.AnsweredPlayerIds == null)
            {
                // The array is rebuilt with Concat on each new answer. A player id that is already
                // present is left as is.
                question.AnsweredPlayerIds = new string[1];
                question.AnsweredPlayerIds[0] = player.id;
            }
            else if (!question.AnsweredPlayerIds.Contains (player.id))
                question.AnsweredPlayerIds = question.AnsweredPlayerIds.Concat (new[] { player.id }).ToArray ();
            
            _dataContext.Save (question);
        }

		/// <summary>
		/// Changes the player in memory and saves it to the store right away, so the new subtopic
		/// stays on the player.
		/// </summary>
		void SetPlayerSubtopic(Player player, string subtopicId) {
			Debug.Log ("Setting default subtopicId " + subtopicId);
			player.subtopicId = subtopicId;
			_dataContext.Save (player);
		}

        /// <summary>
        /// Constructs the question from its stored item.
        /// </summary>
        /// <returns>The question.</returns>
        /// <param name="questionItem">Question item.</param>
        Question ConstructFromDTO(Player player, QuestionDTO questionItem)
		{
			// The player is marked as served and the stored item is saved before the question is
			// built.
			var question = new Question();
            if (questionItem.GetPlayerIds == null)
                questionItem.GetPlayerIds = new List<string>();

            questionItem.GetPlayerIds.Add (player.id);
			_dataContext.Save(questionItem);

			// Takes the first template whose id matches questionItem.templateid; its text, tag and
			// subquestion texts come from there.
			var template = _dataContext.Get<Template> (x => x.id == questionItem.templateid) [0];

			question.text = template.text;
			question.tag = template.tag;
			question.topic = questionItem.topic;
			question.answer = questionItem.answer;
			question.varVals = questionItem.varVals;
			question.id = questionItem.id;
			// Joins the topic and the template's vhNum and lowercases the result; for example,
			// topic "Fractions" with vhNum 2 gives "fractions2".
			question.VHName = (question.topic + template.vhNum).ToLower();
            question.mathRep = questionItem.mathRep;
            question.sqList = new List<SubquestionItem>();
			question.subtopicId = questionItem.subtopicId;

            if(questionItem.options != null)
			    question.options = questionItem.options.ToList();

			if (questionItem.sqList != null)
			{
				var ctr = 0;
				// Subquestion texts come from the template and their answers from
				// questionItem.sqList, matched by position. So sqList needs at least as many
				// entries as template.sqtext.
				foreach(var sqtext in template.sqtext)
				{
					question.sqList.Add(new SubquestionItem
						{
							sqtext = sqtext,
							answer = questionItem.sqList[ctr].answer,
							sqnum = questionItem.sqList[ctr].sqnum,
							sqtype = questionItem.sqList[ctr].sqtype,
                            options = questionItem.sqList[ctr].options.ToList()
						});
					ctr++;
				}
			}

			return question;
		}

		/// <summary>
		/// Worked case: with subtopic.stOrder 3 and descriptiveTopic.stOrder 2, it first looks for
		/// (3, 3) in the same grade. Next it takes any subtopic with subtopic.stOrder 4. Failing
		/// both, it wraps round to the grade's first stored subtopic.
		/// </summary>
		void MoveToNextSubtopic(Player player, int grade, Subtopic currentSubtopic) {
            Debug.LogFormat("Question not found for subtopic {0}. Moving to next subtopic.", player.subtopicId);

			var subtopicOrder = currentSubtopic.descriptiveTopic.stOrder + 1;
			var topicOrder = currentSubtopic.subtopic.stOrder;

			// get next subtopic on same topic
			var nextSubtopic = _dataContext.Get<Subtopic> (x => x.grade == grade && x.subtopic.stOrder == topicOrder && x.descriptiveTopic.stOrder == subtopicOrder).FirstOrDefault();
            if (nextSubtopic != null) {
				Debug.LogFormat("Next subtopic {0}. Moving to next subtopic. subtopic.stOrder={1}, descriptiveTopic.stOrder={2}.", nextSubtopic.id, nextSubtopic.subtopic.stOrder, nextSubtopic.descriptiveTopic.stOrder);
                SetPlayerSubtopic(player, nextSubtopic.id);
			} else {
				// get next subtopic on next topic
				nextSubtopic = _dataContext.Get<Subtopic>(x=>x.grade == grade && x.subtopic.stOrder == topicOrder + 1).FirstOrDefault();
				if (nextSubtopic == null) {
					nextSubtopic = _dataContext.Get<Subtopic>(x=>x.grade == grade)[0];
					Debug.LogFormat("First subtopic id ={0} subtopic.stOrder={1}, descriptiveTopic.stOrder={2}.", nextSubtopic.id, nextSubtopic.subtopic.stOrder, nextSubtopic.descriptiveTopic.stOrder);
					SetPlayerSubtopic(player, nextSubtopic.id);
				}
				else {
					Debug.LogFormat("Next topic {0}. Moving to next subtopic. subtopic.stOrder={1}, descriptiveTopic.stOrder={2}.", nextSubtopic.id, nextSubtopic.subtopic.stOrder, nextSubtopic.descriptiveTopic.stOrder);
					SetPlayerSubtopic(player, nextSubtopic.id);				
				}
			}
		}

		/// <summary>
		/// PlayerPrefs.GetFloat returns 0 for a missing key, so the first call on a device always
		/// starts the download.
		/// </summary>
		public void DownLoad(MonoBehaviour caller, Text errorText)
		{
			// syranex_baseSaved doubles as download progress and completion flag: values below 2
			// mean the subtopic download never finished, so it is started again on each call; 2
			// marks it done.
			if (PlayerPrefs.GetFloat ("syranex_baseSaved") < 2f) {
				var requestObj = 
				new GetQuestionsDTO
				{
					language = Constants.GetLanguage(Application.systemLanguage.ToString())
				};	

				var requesttable = new JsonHelper().ToHashtable(requestObj);
				caller.StartCoroutine (SaveSubtopics(requesttable, errorText));
			}
		}


		/// <summary>
		/// Sends the ids of the questions already stored for this subtopic. It returns the request
		/// without waiting, and the caller passes its text to SaveQuestions once it is done.
		/// </summary>
		public WWW DownloadQuestions(string subtopicId) 
		{
			var questionIds = _dataContext.Get<QuestionDTO>(x=>x.subtopicId == subtopicId).Select(x=>x.id).ToArray();

			var requesttable = new Hashtable();
			requesttable.Add ("subtopicId", subtopicId);
			requesttable.Add ("questionIds", questionIds);

			var request = ExecuteRequest<Hashtable> ("question/getsubtopic", requesttable);
			request.threadPriority = ThreadPriority.Low;
			return request;
		}

		public void SaveQuestions (string wwwtext)
		{
			// Expects a JSON object whose "qList" array holds one table per question. Each
			// question is built with QuestionDTO.Init and then saved.
			var response = Syranex.LearningAPI.Network.Json.JsonDecode (wwwtext) as Hashtable;
			Log.write ("Decoded", Log.LOG_TYPE.INFO);
			var questionTables = response ["qList"] as ArrayList;
			var questions = new List<QuestionDTO>();
			foreach (var vitem in questionTables) {
				var question = new QuestionDTO ();
				question.Init (vitem as Hashtable);
				questions.Add (question);
			}
			Log.write ("Deserialized", Log.LOG_TYPE.INFO);
			foreach (var qitem in questions) {
				_dataContext.Save (qitem, false);
			}
			Log.write ("Questions saved", Log.LOG_TYPE.INFO);
		}

		IEnumerator SaveSubtopics(Hashtable requesttable, Text errorText)
		{
			// When offline, the message shows, the coroutine waits a second and ends without
			// touching the saved progress. The next DownLoad call then tries again.
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				errorText.text = "Please check your internet connection";
				yield return new WaitForSeconds (1);
			}
			else {
				errorText.text = "";
				var request = ExecuteRequest<Hashtable>("question", requesttable);
				request.threadPriority = ThreadPriority.Low;

				var saveStatus = 0f;
				// The network phase fills 0 to 0.5 of the saved progress (request.progress halved);
				// the background save later fills 0.5 to 2.
				while (saveStatus < 0.5f) {
					// Once the request finishes, progress jumps to 0.5 whatever its own progress
					// value was, which ends this loop.
					if (request.isDone)
						saveStatus = 0.5f;
					else 
						saveStatus = request.progress / 2;

					PlayerPrefs.SetFloat ("syranex_baseSaved", saveStatus);
					yield return new WaitForSeconds (0.1f);
				}

				// Failure can only be a finished request with an error here, because the loop
				// above exits only after isDone.
				if (request.isDone && string.IsNullOrEmpty(request.error))
				{
					var wwwText = request.text;
					Log.write(wwwText, Log.LOG_TYPE.INFO);

					// Decoding and saving run on a background thread so the coroutine can keep
					// reporting progress each 0.1 seconds; saveStatus is the only value shared
					// between the two, besides saveFailed.
					var saveFailed = false;
					new System.Threading.Thread(()=> 
						{
							// A background thread does not keep the process alive.
							System.Threading.Thread.CurrentThread.IsBackground = true;
							saveStatus = 0.6f;
							var response = Syranex.LearningAPI.Network.Json.JsonDecode (wwwText) as Hashtable;
							Log.write ("Decoded", Log.LOG_TYPE.INFO);
							saveStatus = 0.75f;

							try
							{
								var subList = new List<Subtopic>();
								var subtopicTables = response ["Integrated"] as ArrayList;
								foreach (var vitem in subtopicTables) {
									var subtopic = new Subtopic ();
									subtopic.Init (vitem as Hashtable);
									subList.Add (subtopic);
								}

								// Subtopics are saved in ascending subtopic.stOrder.
								subList = subList.OrderBy(x=>x.subtopic.stOrder).ToList();

								Log.write ("Deserialized", Log.LOG_TYPE.INFO);

								saveStatus = 0.9f;
								// ctr is a float so the division gives a fraction. With 4
								// subtopics, the progress goes 1.15, 1.4, 1.65 and then 1.9 on the
								// last.
								float ctr = 1;
								foreach (var subtopic in subList) {
									var percentage = ctr/subtopicTables.Count;
									if(percentage < 1)
									{
										saveStatus = 0.9f + percentage;
									}
									else
										saveStatus = 1.9f;
									ctr++;
									_dataContext.Save (subtopic, false);
								}
								Log.write ("Subtopics saved", Log.LOG_TYPE.INFO);
								saveStatus = 1.9f;
							}
							catch (System.Exception e)
							{
								Log.write (string.Format("{0} {1}", e.Message, e.StackTrace), Log.LOG_TYPE.INFO);
								saveFailed = true;
							}

							// Set to 2 even when the try block threw, so the polling loop below
							// always ends; a failed save is not recorded as complete.
							saveStatus = 2f;
						}).Start();

					// Copies the worker's progress into PlayerPrefs every 0.1 seconds until the
					// thread sets 2.
					while (saveStatus < 2f) {
						PlayerPrefs.SetFloat ("syranex_baseSaved", saveStatus);
						yield return new WaitForSeconds (0.1f);
					}

					// On failure the saved progress stays at the last value copied, which is below
					// 2, so DownLoad will start the download again.
					if (saveFailed)
						errorText.text = "Error in SaveSubtopics";
					else {
						Log.write("saving complete", Log.LOG_TYPE.INFO);
						PlayerPrefs.SetFloat ("syranex_baseSaved", 2);
					}

					// Writes PlayerPrefs to disk so the completion flag, or the last progress, is
					// kept after the app closes.
					PlayerPrefs.Save ();
				}
				else if (request.isDone && !string.IsNullOrEmpty(request.error))
				{
					Log.write(request.text + " " + request.error, Log.LOG_TYPE.INFO);
					// Shows the request's own error text to the user.
					errorText.text = request.error;
				} 
				else {
					Log.write("WWW error in SaveSubtopics!", Log.LOG_TYPE.INFO);
					errorText.text = "Error in SaveSubtopics";
				}
			}
		}
    }

}
