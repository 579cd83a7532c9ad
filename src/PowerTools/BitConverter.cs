// PowerTools (the game's own helpers): Game.cs aliases this class; nothing of it is called.
namespace PowerTools
{
    public static class BitConverter
    {
    }
}
