/*
 * Storable record with PlayerId, Grade and answer totals plus arrays of ASummary and
 * SubtopicSummary breakdowns; it has no logic.
 */
namespace Syranex.Core.Entities.Statistic
{
    public class Summary:ADbObject
    {
        
        public string PlayerId;
        public int Grade;
        public int QuestionsAnswered;
        public double CorrectPercent;

        public ASummary[] Weekly;
        public ASummary[] Monthly;
        public ASummary[] Quarterly;
        public SubtopicSummary[] Subtopics;
        public SubtopicSummary[] Style;
        
    }
}
