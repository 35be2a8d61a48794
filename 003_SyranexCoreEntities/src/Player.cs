/*
 * Stored player record that adds a subtopic id, a UserId, a nickname, a grade and a gender to the
 * inherited id.
 */
namespace Syranex.Core.Entities
{
    public class Player : ADbObject
    {
        public string subtopicId;

        public string UserId;
        public string Nickname;
        public int Grade;
        public string Gender;

    }
}
