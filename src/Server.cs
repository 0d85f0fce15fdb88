/*
 * Declares Server as a ServerBase subclass that adds no members.
 */
using UnityEngine;
using UnityEngine.UI;

public class Server : ServerBase
{
}
