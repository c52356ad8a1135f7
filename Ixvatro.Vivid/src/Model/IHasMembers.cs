/*
 * Contract for cache items that hold level members, with a loaded flag and an estimated member
 * count.
 */
namespace Ixvatro.Vivid.Model
{
    using Ixvatro.Utility.Collections;

    public interface IHasMembers
    {
        bool LevelMembersLoaded { get; set; }

        long EstimatedLevelMembersCount { get; set; }

        VulcanCollection<LevelMemberCache> Members { get; }
    }
}
