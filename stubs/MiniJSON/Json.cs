// Stand-in for the MiniJSON library: only imported by the app; nothing of it is called.
namespace MiniJSON
{
    public static class Json { }
}
