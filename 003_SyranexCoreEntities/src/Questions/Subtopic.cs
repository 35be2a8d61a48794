/*
 * Subtopic catalogue entries parsed from a Hashtable tree. Subtopic.Init fills the two
 * SubtopicName parts, the grade, id and question style, and the language array. It builds the
 * question list through QuestionDTO.Init and the templates through Template.Init. Template also
 * inherits ADbObject, so each template carries its own id field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syranex.Core.Entities.DTO;
using Sqo.Attributes;

namespace Syranex.Core.Entities.Questions
{
    public class Subtopic : ADbObject
    {
        public string topic;
        public SubtopicName subtopic;

        public SubtopicName descriptiveTopic;

        [Index]
        public string[] language;
        [Index]
        public int grade;
        public Template[] templates;

        public string questionStyle;

        public QuestionDTO[] qList;

        /// <summary>
        /// The keys subtopic, descriptiveTopic, grade, id, questionStyle, qList, templates and
        /// language are all required. A missing one throws, either from ToString on null or from
        /// foreach over a null list.
        /// </summary>
        public void Init(Hashtable hashtable)
        {
            SubtopicName sbt = new SubtopicName();
            // A missing subtopic Hashtable reaches SubtopicName.Init as null and throws on that
            // method's first key lookup.
            sbt.Init(hashtable["subtopic"] as Hashtable);
            this.subtopic = sbt;
            sbt = new SubtopicName();
            sbt.Init(hashtable["descriptiveTopic"] as Hashtable);
            this.descriptiveTopic = sbt;
            // A grade of "5" parses to 5, while non-integer text such as "five" silently leaves 0.
            int.TryParse(hashtable["grade"].ToString(), out this.grade);
            this.id = hashtable["id"].ToString();
            this.questionStyle = hashtable["questionStyle"].ToString();
            ArrayList qArray = hashtable["qList"] as ArrayList;
            List<QuestionDTO> items = new List<QuestionDTO>();
            // Source order is preserved, so the nth source question becomes qList[n].
            foreach (object item in qArray)
            {
                QuestionDTO q = new QuestionDTO();
                q.Init(item as Hashtable);
                items.Add(q);
            }
            this.qList = items.ToArray();

            ArrayList tArray = hashtable["templates"] as ArrayList;
            List<Template> templateItems = new List<Template>();
            foreach (object item in tArray)
            {
                Template template = new Template();
                template.Init(item as Hashtable);
                templateItems.Add(template);
            }
            this.templates = templateItems.ToArray();

            List<string> localizations = new List<string>();
            // Each entry is stored as its ToString text, so ["en","de"] becomes a two-element
            // string array carrying the Index attribute.
            foreach (object item in hashtable["language"] as ArrayList)
            {
                localizations.Add(item.ToString());
            }
            this.language = localizations.ToArray();
        }
    }

    public class SubtopicName
    {
        [Index]
        public string name;
        [Index]
        public int stOrder;

        /// <summary>
        /// Both name and stOrder must be present. An stOrder of "3" gives 3, and unparsable text
        /// gives 0.
        /// </summary>
        public void Init(Hashtable hashtable)
        {
            this.name = hashtable["name"].ToString();
            int.TryParse(hashtable["stOrder"].ToString(), out this.stOrder);
        }
    }

    public class Template : ADbObject
    {
        [MaxLength(255)]
        public string text;
        public string[] sqtext;
        public string tag;
        public int vhNum;

        /// <summary>
        /// The keys text, id and vhNum are required. The keys tag and sqtext are optional and stay
        /// null when absent.
        /// </summary>
        public void Init(Hashtable hashtable)
        {
            this.text = hashtable["text"].ToString();
            this.id = hashtable["id"].ToString();
            int.TryParse(hashtable["vhNum"].ToString(), out this.vhNum);
            if (hashtable["tag"] != null)
                this.tag = hashtable["tag"].ToString();
            if (hashtable["sqtext"] != null)
            {
                List<string> list = new List<string>();
                // A present sqtext must be an ArrayList, and its entries are copied as strings in
                // order.
                foreach (object item in hashtable["sqtext"] as ArrayList)
                {
                    list.Add(item.ToString());
                }
                this.sqtext = list.ToArray();
            }

        }
    }
}
