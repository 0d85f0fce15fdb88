/// <summary>
/// Holds the static methods that ParadigmML "reflection" tokens name in their "method" entry;
/// ParadigmMLReflectionLeaf looks them up on this class by name and uses what they return as
/// progress. No token in the game's data names one yet.
/// </summary>
public static class PMLReflect
{
}
