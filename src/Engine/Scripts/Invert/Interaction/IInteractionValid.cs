// A behaviour that says whether its interaction may run now (the game's own code); Interaction.Enabled asks it.
public interface IInteractionValid
{
    bool IsInteractionValid { get; }
}
