// Stand-in for the game's HGCSharpUtils library: IBConfig imports these two classes and calls none of
// their members.
namespace HGCSharpUtils
{
    public static class Utils
    {
    }

    public static class FrameController
    {
    }
}
