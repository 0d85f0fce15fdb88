using UnityEngine;

/// <summary>
/// Inception context part: the level being played, which sets the kill reward.
/// </summary>
public class InceptionLevel : MonoBehaviour
{
    [SerializeField]
    private int _currentLevel = 1;

    public int currentLevel
    {
        get
        {
            return _currentLevel;
        }
    }
}
