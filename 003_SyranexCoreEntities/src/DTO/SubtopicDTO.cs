/*
 * Subtopic id plus its questions, rebuilt from a Hashtable by running QuestionDTO.Init on each
 * qList element.
 */
using System.Collections;
using System.Collections.Generic;

namespace Syranex.Core.Entities.DTO
{
    public class SubtopicDTO
    {
        public string id;
        public QuestionDTO[] qList;

        /// <summary>
        /// Both id and qList are required. A missing id throws on ToString and a missing qList
        /// throws in foreach, while an empty qList gives an empty array.
        /// </summary>
        public void Init(Hashtable hashtable)
        {

            this.id = hashtable["id"].ToString();
            ArrayList qArray = hashtable["qList"] as ArrayList;
            List<QuestionDTO> items = new List<QuestionDTO>();
            foreach (object item in qArray)
            {
                QuestionDTO q = new QuestionDTO();
                q.Init(item as Hashtable);
                items.Add(q);
            }
            this.qList = items.ToArray();
        }

    }
}
