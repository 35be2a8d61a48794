/*
 * Subquestion values read from a parsed Hashtable in which each key is optional.
 */
using System.Collections;
using System.Collections.Generic;

namespace Syranex.Core.Entities.DTO
{
    public class SubquestionItemDTO
    {
        public int sqnum;
        public int sqtype;
        public int answer;
        public string[] options;

        /// <summary>
        /// A missing key leaves its field at the default, 0 or null. A present but non-numeric
        /// value also ends as 0 because TryParse writes 0 on failure, so an sqtype of "a" gives 0.
        /// </summary>
        public void Init(Hashtable hashtable)
        {
            if (hashtable["sqnum"] != null)
                int.TryParse(hashtable["sqnum"].ToString(), out this.sqnum);
            if (hashtable["sqtype"] != null)
                int.TryParse(hashtable["sqtype"].ToString(), out this.sqtype);
            if (hashtable["answer"] != null)
                int.TryParse(hashtable["answer"].ToString(), out this.answer);
            if (hashtable["options"] != null)
            {
                List<string> list = new List<string>();
                // When present, options must be an ArrayList. Its elements are kept as ToString
                // text in their original order.
                foreach (object item in hashtable["options"] as ArrayList)
                {
                    list.Add(item.ToString());
                }
                this.options = list.ToArray();
            }
        }

    }
}
