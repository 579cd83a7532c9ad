/// <summary>
/// Implementers expose a Target that callers can both read and replace with a Grunt.
/// </summary>
public interface ITE_Target
{
    Grunt Target { get; set; }
}
