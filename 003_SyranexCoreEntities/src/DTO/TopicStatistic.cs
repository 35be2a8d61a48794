/*
 * A name with a total question count and a right-question count; the class holds no logic.
 */
namespace Syranex.Core.Entities.DTO
{
    public class TopicStatistic
    {
        public string Name;
        public int QuestionsCount;
        public int RightQuestionsCount;
    }
}
