/*
 * Runs one question round. It fetches the next question for a player, records the answer as a
 * statistic and triggers an upload of stored statistics. After a one-second delay it raises
 * HideQuestionPopup with the outcome. The player comes from UserManager when a stored id exists at
 * Awake, or later when none is passed in. AnswerQuestion starts three coroutines in order. The
 * first two do all their work before their first yield, so saving and sending finish inside
 * StartCoroutine before the popup delay begins.
 */
using System;
using System.Collections;
using Syranex.Core.Entities.DTO;
using Syranex.LearningAPI.BusinessLogicLayer;
using Syranex.LearningAPI.Util;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Syranex.Core.Entities;
using Syranex.Core.Entities.Questions;
using Syranex.Core.Entities.Statistic;

namespace Syranex.LearningAPI.UI
{
    public class QuestionPopup : MonoUI
    {


        private Player _player;
    
        public int CorrectAnswerSceneId = 0;
        public int WrongAnswerSceneId = 0;

    
        private UserManager userManager = new UserManager();
        private StatisticManager statManager = new StatisticManager();
        private QuestionManager questionManager = new QuestionManager();
    

    

        public delegate void HideQuestionPopupHandler(bool correct);
        public event HideQuestionPopupHandler HideQuestionPopup;


        bool statSending = false;



        void Awake()
        {
            CheckConnection();

            // An empty value means no player has been stored, and _player then stays null until
            // AskQuestion or AnswerQuestion sets it.
            var playerId = PlayerPrefs.GetString("syranex_playerId");


            // There is a player in the local storage
            if (!(string.IsNullOrEmpty(playerId)))
                _player = userManager.GetCurrentPlayer();
        }



        /// <summary>
        /// A null player falls back to the stored current player. Whichever player is used is kept
        /// in _player, so the later statistic record belongs to them.
        /// </summary>
        public Question AskQuestion(Player player, int grade)
        {

            if (player == null)
                this._player = userManager.GetCurrentPlayer();
            else
                _player = player;


            return questionManager.GetNextQuestion(this._player, grade);
        }


        public void AnswerQuestion(Question currentQuestion, int answer, List<int> subquestionAnswers, List<float> answerTimes)
        {
            // Correctness depends only on the whole-question answer. Subquestion answers are
            // recorded but do not change it.
            bool correct = answer == currentQuestion.answer;

            if (_player == null)
                this._player = userManager.GetCurrentPlayer();

            //Save statistic item
            StartCoroutine(SaveStatisticItem(_player.id, correct, currentQuestion, subquestionAnswers, answerTimes));

            //Send all statistic items in the local storage to the server.
            StartCoroutine(CheckAndSendStat(_player));

            //Popup result a tick or an x.
            StartCoroutine(PopupResult(correct));

        }


        private IEnumerator SaveStatisticItem(string playerId, bool correct, Question currentQuestion, List<int> subquestionAnswers, List<float> answerTimes)
        {
            // The record id is the hash code of a fresh GUID, written as a decimal integer string.
            string id = Guid.NewGuid().GetHashCode().ToString();

            //If the question is a multi-parted, send subquestion statistics as well.
            List<SubquestionStatItem> subquestions = null;
            // After the loop, k equals the number of subquestions and indexes the whole-question
            // time below. So answerTimes needs one more entry than subquestionAnswers: with two
            // subquestions, answerTimes[0] and [1] are per part and answerTimes[2] is the total.
            // With no subquestions, answerTimes[0] is used.
            int k = 0;
            if (subquestionAnswers != null)
            {
                subquestions = new List<SubquestionStatItem>();
                foreach (var subquestionAnswer in subquestionAnswers)
                {
                   subquestions.Add(new SubquestionStatItem
                                        {
                                            qnum = k,
                                            useranswer = subquestionAnswer,
                                            answer = currentQuestion.sqList[k].answer,
                                            answertime = answerTimes[k]
                                        });
                    k++;

                }

            }

            var statItem = new StatItem
            {
                game = "madhop",
                id = id,
                answer = Convert.ToInt32(correct),
                date = DateExtension.ToUnixTimestamp(DateTime.UtcNow),
                playerId = playerId,
                mode = "practice",
                questionId = currentQuestion.id,
                subject = "Math",
                subtopicId = currentQuestion.subtopicId,
                grade = _player.Grade,
                subquestions = subquestions == null ? null : subquestions.ToArray(),
                answertime = answerTimes[k]
            };

            // The counter is raised after the item is saved, so CheckAndSendStat, started right
            // after this coroutine, already sees the new count.
            questionManager.UpdateQuestion(currentQuestion, _player);
            statManager.Save<StatItem>(statItem);
            PlayerPrefs.SetInt("syranex_statCount", PlayerPrefs.GetInt("syranex_statCount") + 1);

            yield return 0;
        }

        private IEnumerator CheckAndSendStat(Player player)
        {
            var statCount = PlayerPrefs.GetInt("syranex_statCount");
            Log.write("stat count = " + statCount, Log.LOG_TYPE.INFO);

            // Sends once at least one item has been counted. The id list covers every stored
            // player in the answering player's grade, not only that player, and this component is
            // passed along with it.
            if (statCount >= 1)
            {
                var players = userManager.GetPlayers(x => x.Grade == player.Grade).ToList<Player>();
              
                statManager.SendStatAndUpdateQuestions(players.Select(x => x.id).ToList(), this);
              
            }

            yield return 0;



        }


        private IEnumerator PopupResult(bool correct)
        {
            // HideQuestionPopup fires one second after the answer, and not at all if no listener
            // is attached.
            yield return new WaitForSeconds(1f);

            if (HideQuestionPopup != null)
                HideQuestionPopup(correct);

        }


    }
}
