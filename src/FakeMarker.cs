/// <summary>
/// Empty internal class with only a parameterless public constructor.
/// </summary>
internal class FakeMarker
{
    public FakeMarker()
    {
    }
}
