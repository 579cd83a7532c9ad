/// <summary>
/// Exposes one read-only flag telling whether an interaction is currently valid.
/// </summary>
public interface IInteractionValid
{
    bool IsInteractionValid { get; }
}
