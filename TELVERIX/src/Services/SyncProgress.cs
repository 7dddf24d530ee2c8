/*
 * Stages a synchronisation reports, plus two failure states; None means idle.
 */
namespace TELVERIX.Services
{
    public enum SyncProgress
    {
        None = 0,
        Init,
        Subscriptions,
        ChannelInfo,
        ChannelContent,
        SeenVideos,
        Extra,
        FailureBecauseOfGoogle,
        Failure
    }
}
