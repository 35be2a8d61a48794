/*
 * Request payload carrying only a player id string, with no behavior of its own.
 */
namespace Syranex.Core.Entities.DTO
{
    public class GetSubtopicStatisticDTO
    {
        public string playerId;
    }
}
