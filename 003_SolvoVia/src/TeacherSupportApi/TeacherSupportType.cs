/*
 * Channels through which a learner can reach teacher support.
 */
namespace SolvoVia.TeacherSupportApi
{
    public enum TeacherSupportType
    {
        Chat = 0,
        Call = 1,
        Forum = 2
    }
}
