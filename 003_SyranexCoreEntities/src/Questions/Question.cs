/*
 * Storable question model and its supporting types. A Question inherits its id from ADbObject and
 * holds lists of SubquestionItem and QuestionVar beside a varVals string map. Unlike QuestionDTO
 * it uses Lists rather than arrays and has no parsing code.
 */
using System.Collections.Generic;
using Sqo.Attributes;

namespace Syranex.Core.Entities.Questions
{
    public class Question : ADbObject
    {
        public string topic;
        public int sublevel;
        public string subtopicId;
        /// <summary>
        /// The Sqo MaxLength(255) attribute is applied to text here, whereas QuestionDTO puts it on
        /// templateid.
        /// </summary>
        [MaxLength(255)]
        public string text;
        public string mathRep;
        public int answer;
        public List<string> options;
        public string tag;

        public List<SubquestionItem> sqList;
        public List<QuestionVar> vars;
        public string VHName;
        public Dictionary<string, string> varVals;
    }

    public class QuestionVar
    {
        public string varType;
        public int num;
    }

    public class SubquestionItem
    {
        public int sqnum;
        public int sqtype;
        public int answer;
        public string sqtext;
        public string sqAt;
        public List<string> options;
    }
}
