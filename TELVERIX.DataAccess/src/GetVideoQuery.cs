/*
 * Looks up one stored video by its Id in the local database only, giving null when no row matches.
 */
using System.Threading.Tasks;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;

namespace TELVERIX.DataAccess
{
    public class GetVideoQuery : StandardQueryBase
    {
        private readonly string _videoId;
        
        public GetVideoQuery(string videoId){
            _videoId = videoId;
        }

        public Task<Video> ExecuteAsync(){
            return DbConnectionAsync.Table<Video>().Where(v=>v.Id == _videoId).FirstOrDefaultAsync();
        }
    }
}
