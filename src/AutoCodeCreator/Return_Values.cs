/*
 * Lists the three outcomes a verification check can report.
 */
namespace AutoCodeCreator
{
    public enum Return_Values { Verified, Could_Not_Connect, Not_Verified};
}
