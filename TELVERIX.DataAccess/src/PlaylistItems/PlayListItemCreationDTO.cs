/*
 * Request body that adds a video to a playlist by id. The resource kind is fixed to the video kind
 * and has no setter.
 */
namespace TELVERIX.DataAccess.PlaylistItems
{
    class PlayListItemCreationDTO
    {
        public Snippet snippet { get; set; }
    }

    class Snippet
    {
        public string playlistId { get; set; }
        public Resourceid resourceId { get; set; }
    }

    class Resourceid
    {
        public string kind { get { return "youtube#video"; } }

        public string videoId { get; set; }
    }
}
