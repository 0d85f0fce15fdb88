using UnityEngine;

/// <summary>
/// Inception context part: takes a dead enemy off the field with a pow.
/// </summary>
public class InceptionKiller : MonoBehaviour
{
    public void kill(InceptionCharacter character)
    {
        SharedPow.Make().transform.position = character.transform.position;
        Destroy(character.gameObject);
    }
}
