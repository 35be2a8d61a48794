/*
 * Player statistics rebuilt from a parsed Hashtable. Init walks seven named lists in turn.
 * Summary, Weekly, Monthly and Quarterly become ASummary arrays. Subtopics, Topics and Style
 * become SubtopicSummary arrays. Each element is initialised from its own nested Hashtable.
 */
using System.Collections;
using System.Collections.Generic;
using Syranex.Core.Entities.Statistic;

namespace Syranex.Core.Entities.DTO
{
    public class StatisticSummaryDTO
    {
        public string PlayerId;
        public ASummary[] Summary;
        public ASummary[] Weekly;
        public ASummary[] Monthly;
        public ASummary[] Quarterly;
        public SubtopicSummary[] Subtopics;
        public SubtopicSummary[] Topics;
        public SubtopicSummary[] Style;

        /// <summary>
        /// Only Quarterly is optional. A missing or non-list Quarterly leaves that field untouched.
        /// Any other missing list makes foreach throw on the null entries value.
        /// </summary>
        public void Init(Hashtable hashtable)
        {

            ArrayList entries = hashtable["Summary"] as ArrayList;
            List<ASummary> items = new List<ASummary>();
            // Each element is cast with as Hashtable, so an element that is not a Hashtable
            // reaches ASummary.Init as null.
            foreach (object item in entries)
            {
                ASummary summary = new ASummary();
                summary.Init(item as Hashtable);
                items.Add(summary);
            }
            this.Summary = items.ToArray();

            // items is recreated for each section so every array gets its own list. Reusing the
            // previous list would carry Summary rows into Weekly.
            entries = hashtable["Weekly"] as ArrayList;
            items = new List<ASummary>();
            foreach (object item in entries)
            {
                ASummary summary = new ASummary();
                summary.Init(item as Hashtable);
                items.Add(summary);
            }
            this.Weekly = items.ToArray();

            entries = hashtable["Monthly"] as ArrayList;
            items = new List<ASummary>();
            foreach (object item in entries)
            {
                ASummary summary = new ASummary();
                summary.Init(item as Hashtable);
                items.Add(summary);
            }
            this.Monthly = items.ToArray();

            entries = hashtable["Quarterly"] as ArrayList;
            // Unlike the other sections this one is guarded, so an absent Quarterly stays at its
            // prior value, which is null on a fresh object.
            if (entries != null)
            {
                items = new List<ASummary>();
                foreach (object item in entries)
                {
                    ASummary summary = new ASummary();
                    summary.Init(item as Hashtable);
                    items.Add(summary);
                }
                this.Quarterly = items.ToArray();
            }

            // SubtopicSummary.Init also reads GradeAnswersPercent and Name from every element, so
            // an element missing either key throws.
            entries = hashtable["Subtopics"] as ArrayList;
            List<SubtopicSummary> subtopics = new List<SubtopicSummary>();
            foreach (object item in entries)
            {
                SubtopicSummary subtopic = new SubtopicSummary();
                subtopic.Init(item as Hashtable);
                subtopics.Add(subtopic);
            }
            this.Subtopics = subtopics.ToArray();

            entries = hashtable["Topics"] as ArrayList;
            subtopics = new List<SubtopicSummary>();
            foreach (object item in entries)
            {
                SubtopicSummary subtopic = new SubtopicSummary();
                subtopic.Init(item as Hashtable);
                subtopics.Add(subtopic);
            }
            this.Topics = subtopics.ToArray();

            // Style uses the same SubtopicSummary shape as Subtopics and Topics. For example, two
            // entries in the Style list yield a two-element array in list order.
            entries = hashtable["Style"] as ArrayList;
            subtopics = new List<SubtopicSummary>();
            foreach (object item in entries)
            {
                SubtopicSummary subtopic = new SubtopicSummary();
                subtopic.Init(item as Hashtable);
                subtopics.Add(subtopic);
            }
            this.Style = subtopics.ToArray();
        }
    }

}
