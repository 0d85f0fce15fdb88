/// <summary>
/// A UIEntity whose visual comes from Helpers.create with "chicklets/" plus the prefab name.
/// </summary>
public class Chicklet : UIEntity
{
    public Tray tray;

    public Chicklet(string prefabName)
    {
        _visual = Helpers.create("chicklets/" + prefabName);
    }
}
