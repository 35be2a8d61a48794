/*
 * Base summary row whose virtual Init reads optional fields from a Hashtable; SubtopicSummary
 * overrides Init and extends it.
 */
using System.Collections;

namespace Syranex.Core.Entities.Statistic
{
    public class ASummary
    {

        public int Number;
        public int Grade;
        public int AnswersCount;
        public double CorrectAnswersPercent;

        public string PlayerId;

        /// <summary>
        /// Each key is null-checked first, so absent keys keep their defaults. Parse failures give
        /// 0, so a CorrectAnswersPercent of "abc" yields 0.0. double.TryParse follows the current
        /// culture, so "72.5" yields 72.5 only where the dot is the decimal separator.
        /// </summary>
        public virtual void Init(Hashtable hashtable)
        {
            if (hashtable["CorrectAnswersPercent"] != null)
                double.TryParse(hashtable["CorrectAnswersPercent"].ToString(), out this.CorrectAnswersPercent);
            if (hashtable["Number"] != null)
                int.TryParse(hashtable["Number"].ToString(), out this.Number);
            if (hashtable["Grade"] != null)
                int.TryParse(hashtable["Grade"].ToString(), out this.Grade);
            if (hashtable["AnswersCount"] != null)
                int.TryParse(hashtable["AnswersCount"].ToString(), out this.AnswersCount);

            if (hashtable["PlayerId"] != null)
                this.PlayerId = hashtable["PlayerId"].ToString();
        }
    }
}
