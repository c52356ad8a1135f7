/*
 * Member kinds. Unknown is zero, so a default-initialized value reads as Unknown.
 */
namespace Ixvatro.Vivid
{
    public enum MemberType
    {
        Unknown = 0,
        Regular = 1,
        All = 2,
        Measure = 3,
        Formula = 4
    }
}
