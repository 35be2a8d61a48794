using System.Collections;
using System.Collections.Generic;
using Syranex.Core.Entities.Statistic;

namespace Syranex.Core.Entities.DTO
{
    /// <summary>
    /// Statistics reply for one player, split into periods and into subtopic, topic and style
    /// groups.
    /// </summary>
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
        /// Summary, Weekly, Monthly, Subtopics, Topics and Style must be lists, or their loops
        /// throw on null; only Quarterly may be absent.
        /// </summary>
        public void Init(Hashtable hashtable)
        {

            ArrayList cfArray = hashtable["Summary"] as ArrayList;
            List<ASummary> items = new List<ASummary>();
            foreach (object item in cfArray)
            {
                ASummary cf = new ASummary();
                // Each element must be a table; a non-table element reaches ASummary.Init as null
                // and throws.
                cf.Init(item as Hashtable);
                items.Add(cf);
            }
            this.Summary = items.ToArray();

            cfArray = hashtable["Weekly"] as ArrayList;
            items = new List<ASummary>();
            foreach (object item in cfArray)
            {
                ASummary cf = new ASummary();
                cf.Init(item as Hashtable);
                items.Add(cf);
            }
            this.Weekly = items.ToArray();

            cfArray = hashtable["Monthly"] as ArrayList;
            items = new List<ASummary>();
            foreach (object item in cfArray)
            {
                ASummary cf = new ASummary();
                cf.Init(item as Hashtable);
                items.Add(cf);
            }
            this.Monthly = items.ToArray();

            cfArray = hashtable["Quarterly"] as ArrayList;
            // With no Quarterly list the field stays null, so readers must check it before use.
            if (cfArray != null)
            {
                items = new List<ASummary>();
                foreach (object item in cfArray)
                {
                    ASummary cf = new ASummary();
                    cf.Init(item as Hashtable);
                    items.Add(cf);
                }
                this.Quarterly = items.ToArray();
            }

            cfArray = hashtable["Subtopics"] as ArrayList;
            List<SubtopicSummary> subtopics = new List<SubtopicSummary>();
            foreach (object item in cfArray)
            {
                SubtopicSummary subtopic = new SubtopicSummary();
                // Name and GradeAnswersPercent are required in every element by
                // SubtopicSummary.Init.
                subtopic.Init(item as Hashtable);
                subtopics.Add(subtopic);
            }
            this.Subtopics = subtopics.ToArray();

            cfArray = hashtable["Topics"] as ArrayList;
            subtopics = new List<SubtopicSummary>();
            foreach (object item in cfArray)
            {
                SubtopicSummary subtopic = new SubtopicSummary();
                subtopic.Init(item as Hashtable);
                subtopics.Add(subtopic);
            }
            this.Topics = subtopics.ToArray();

            cfArray = hashtable["Style"] as ArrayList;
            subtopics = new List<SubtopicSummary>();
            foreach (object item in cfArray)
            {
                SubtopicSummary subtopic = new SubtopicSummary();
                subtopic.Init(item as Hashtable);
                subtopics.Add(subtopic);
            }
            this.Style = subtopics.ToArray();
        }
    }

}
