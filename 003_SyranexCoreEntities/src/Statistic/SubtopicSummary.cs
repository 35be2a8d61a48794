/*
 * ASummary extended with a Name and a GradeAnswersPercent value.
 */
using System.Collections;

namespace Syranex.Core.Entities.Statistic
{
    public class SubtopicSummary : ASummary
    {
        
        public string Name;
        public double GradeAnswersPercent;

        /// <summary>
        /// Runs the base parsing first, then requires GradeAnswersPercent and Name; a missing one
        /// throws.
        /// </summary>
        public override void Init(Hashtable hashtable)
        {
            base.Init(hashtable);
            double.TryParse(hashtable["GradeAnswersPercent"].ToString(), out this.GradeAnswersPercent);
            this.Name = hashtable["Name"].ToString();
        }
    }
}
