using UnityEngine;

/// <summary>
/// Inception context part: floats a short text up from an object, through SharedOneUp.
/// </summary>
public class InceptionOneUpText : MonoBehaviour
{
    public void play(GameObject at, string text)
    {
        SharedOneUp.Make(text).transform.position = at.transform.position;
    }
}
