/*
 * Turns a decoded JSON array into SubtopicDTO objects, one per element in the same order. A null
 * list throws on the foreach.
 */
using System.Collections;
using System.Collections.Generic;
using Syranex.Core.Entities.DTO;

namespace Syranex.LearningAPI.SyncHelper
{
    public static class ArrayListExtensions
    {
        /// <summary>
        /// Builds one SubtopicDTO per decoded table through its Init.
        /// </summary>
        public static List<SubtopicDTO> ToSubtopicDTOList(this ArrayList list)
        {
            var result = new List<SubtopicDTO>();
            foreach (var vitem in list)
            {
                var dto = new SubtopicDTO();
                // An element that is not a Hashtable reaches Init as null through the 'as' cast.
                dto.Init(vitem as Hashtable);
                result.Add(dto);
            }
            return result;
        }
    }
}
