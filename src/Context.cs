/*
 * A MonoBehaviour with only an empty public constructor.
 */
using UnityEngine;

public class Context : MonoBehaviour
{
	public Context()
	{
	}
}
