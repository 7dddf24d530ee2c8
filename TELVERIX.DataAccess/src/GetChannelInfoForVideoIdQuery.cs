/*
 * Finds, from the local database only, the channel that uploaded a video. It loads the video, then
 * the ChannelInfo whose uploads playlist id equals the video's PlaylistId, and returns null if
 * either is missing.
 */
using System.Threading.Tasks;
using TELVERIX.Domain;

namespace TELVERIX.DataAccess
{
    public class GetChannelInfoForVideoIdQuery : Infra.StandardQueryBase
    {
        private readonly string _videoId;

        public GetChannelInfoForVideoIdQuery(string videoId){
            _videoId = videoId;
        }

        public async Task<ChannelInfo> ExecuteAsync(){
            Video video = await DbConnectionAsync.Table<Video>().Where(vid=>vid.Id == _videoId).FirstOrDefaultAsync().ConfigureAwait(false);
            // A video not yet in the local database has no known channel.
            if (video == null)
                return null;
            return await DbConnectionAsync.Table<ChannelInfo>().Where(ci => ci.UploadedVideoPlaylistId == video.PlaylistId).FirstOrDefaultAsync().ConfigureAwait(false); ;
        }
    }
}
