using UnityEngine;

/// <summary>
/// Inception context part: drops a code token where an enemy died; SharedCodeDrop flies it into
/// the lines-of-code display, where it goes.
/// </summary>
public class InceptionCodeDropper : MonoBehaviour
{
    public void drop(GameObject from)
    {
        GameObject token = Helpers.create("shared/sharedCodeDrop");
        token.transform.SetParent(CanvasManager.GetLayerOf(from), false);
        token.transform.position = from.transform.position;
        token.GetComponent<SharedCodeDrop>().play(() => Destroy(token));
    }
}
