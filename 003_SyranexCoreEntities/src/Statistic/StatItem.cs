/*
 * Storable statistic record keyed by subtopic, player and question ids. Its SubquestionStatItem
 * rows each hold an answer, a useranswer and an answertime for a given qnum.
 */
namespace Syranex.Core.Entities.Statistic
{
    public class StatItem : ADbObject
    {
        public string subtopicId;
        public string playerId;
        public string questionId;
        public double date;
        public string mode;
        public int grade;
        public int answer;
        public string subject;
        public string game;
        public float answertime;

        public SubquestionStatItem[] subquestions;
    }

    public class SubquestionStatItem
    {
        public int qnum;
        public int answer;
        public int useranswer;
        public float answertime;
    }
}
