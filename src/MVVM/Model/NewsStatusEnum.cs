/*
 * Two-state news status, with Active as zero and Inactive as one.
 */
namespace PelraLix.MVVM.Model
{
    public enum NewsStatusEnum
    {
        Active, Inactive
    }
}
