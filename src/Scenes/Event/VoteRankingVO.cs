/*
 * Holds one ranking record: a kind_code key with its vote count and rank.
 */
namespace Scenes.Event
{
    public class VoteRankingVO
    {
        public enum KIND { valentine2019 = 1 }

        public int kind_code;
        public int vote;
        public int rank;
    }
}
