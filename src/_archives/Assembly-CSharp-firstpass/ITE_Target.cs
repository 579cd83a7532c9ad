// A tower effect that aims at a grunt (the game's own code): the tower hands it its target before triggering.
public interface ITE_Target
{
    Grunt Target { get; set; }
}
