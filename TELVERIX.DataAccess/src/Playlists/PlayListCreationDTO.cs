/*
 * Request body that carries only the title of a new playlist.
 */
namespace TELVERIX.DataAccess.Playlists
{
    class PlayListCreationDTO
    {
        public Snippet snippet { get; set; }
    }

    class Snippet
    {
        public string title { get; set; }
    }
}
