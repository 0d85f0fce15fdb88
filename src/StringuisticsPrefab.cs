/*
 * Applies loaded translations to this object's texts as soon as it awakes.
 */
using UnityEngine;

public class StringuisticsPrefab : MonoBehaviour
{
    void Awake()
    {
        Stringuistics.AutoTranslate (gameObject);
    }
}
