// Entry point of the stand-in for Google's YouTube Data API v3 / OAuth servers used by TELVERIX;
// not the real service. Usage: YouTube <data.json> [--urls http://127.0.0.1:5080]
namespace YouTube
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            YouTubeServer.Create(args).Run();
        }
    }
}
