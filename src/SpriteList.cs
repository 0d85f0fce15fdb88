/*
 * Holds an inspector-editable array of sprites, each paired with a size.
 */
using UnityEngine;


public class SpriteList : MonoBehaviour
{
	[SerializeField]
	public SpriteProperty[] sprites;

	[System.Serializable]
	public class SpriteProperty
	{
		public Sprite sprite;
		public Vector2 size;
	}
}
