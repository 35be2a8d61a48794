/*
 * Plain request payload holding a subtopic id, a language and a grade, all as strings, with no
 * behavior.
 */
namespace Syranex.Core.Entities.DTO
{
    public class GetQuestionsDTO
    {
        public string subtopicId;
        public string language;
        public string grade;
    }
}
