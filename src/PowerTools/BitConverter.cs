/*
 * Declares a member-less static class; inside PowerTools, plain BitConverter resolves here.
 */
namespace PowerTools
{
    public static class BitConverter
    {
    }
}
