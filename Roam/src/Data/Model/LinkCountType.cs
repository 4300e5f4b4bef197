/*
 * Keys for IRepository.UpdateLinkCount and GetLinkCount.
 */
namespace Roam.Data.Model
{
    public enum LinkCountType
    {
        MyTasks,
        UnreadNotifications,
        LocationAware,		
    }
}
