/*
 * Plain field bag grouping user and player ids, the profile values username, gender, grade and
 * language, and the mobileVersion, token and defaultSubtopicId strings.
 */
namespace Syranex.Core.Entities.DTO
{
    public class UpdatePlayerDTO
    {
        public string username;
        public string userId;
        public string playerId;
        public string gender;
        public int grade;
        public string language;
        public string mobileVersion; 
        public string token;
        public string defaultSubtopicId;
    }
}
