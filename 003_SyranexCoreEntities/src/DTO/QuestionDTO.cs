/*
 * Question record rebuilt from a parsed Hashtable/ArrayList tree, with its id inherited from
 * ADbObject. Init copies the scalar fields and turns the options ArrayList into a string array. It
 * builds each SubquestionItemDTO by passing that item's nested Hashtable to its Init. It also
 * copies the varVals table into a string dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syranex.Core.Entities.Questions;
using Sqo.Attributes;

namespace Syranex.Core.Entities.DTO
{
    public class QuestionDTO : ADbObject
    {
        public string[] AnsweredPlayerIds;
        public List<string> GetPlayerIds;
        public string topic;
        [Index]
        public string subtopicId;
        public int sublevel;
        [MaxLength(255)]
        public string templateid;
        public string mathRep;
        public int answer;
        public string[] options;
        public string tag;

        public SubquestionItemDTO[] sqList;
        public QuestionVar[] vars;
        public Dictionary<string, string> varVals;

        /// <summary>
        /// The keys sublevel, subtopicId, templateid, id and answer must be non-null, since each is
        /// read with an unguarded ToString. The keys options, topic, mathRep and sqList are
        /// optional.
        /// </summary>
        public void Init(Hashtable hashtable)
        {
            // TryParse writes 0 when the text is not an integer, so a sublevel of "2" gives 2
            // while "two" gives 0 without throwing.
            int.TryParse(hashtable["sublevel"].ToString(), out this.sublevel);
            this.subtopicId = hashtable["subtopicId"].ToString();
            this.templateid = hashtable["templateid"].ToString();
            this.id = hashtable["id"].ToString();
            int.TryParse(hashtable["answer"].ToString(), out this.answer);



            if (hashtable["options"] != null)
            {
                List<string> list = new List<string>();
                // When present, options must be an ArrayList. Each element is stored as its
                // ToString text, so a numeric 4 becomes "4".
                foreach (object item in hashtable["options"] as ArrayList)
                {
                    list.Add(item.ToString());
                }
                this.options = list.ToArray();

            }
            if (hashtable["topic"] != null)
                this.topic = hashtable["topic"].ToString();
            if (hashtable["mathRep"] != null)
                this.mathRep = hashtable["mathRep"].ToString();

            // The as cast yields null for a missing key or a non-list value, which leaves sqList
            // null rather than empty.
            ArrayList sqArray = hashtable["sqList"] as ArrayList;
            if (sqArray != null)
            {
                List<SubquestionItemDTO> items = new List<SubquestionItemDTO>();
                foreach (object item in sqArray)
                {
                    SubquestionItemDTO sq = new SubquestionItemDTO();
                    sq.Init(item as Hashtable);
                    items.Add(sq);
                }
                this.sqList = items.ToArray();
            }

            // varVals is replaced by a fresh dictionary on every call. The source key must hold a
            // Hashtable, and two keys with the same ToString text would make Add throw.
            this.varVals = new Dictionary<string, string>();
            foreach (object k in (hashtable["varVals"] as Hashtable).Keys)
            {
                this.varVals.Add(k.ToString(), (hashtable["varVals"] as Hashtable)[k].ToString());
            }

        }
    }
}
