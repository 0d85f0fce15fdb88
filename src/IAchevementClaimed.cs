/*
 * Contract that builds a MonoBehaviour from a type id and an Action.
 */
using System;
using UnityEngine;

public interface IAchevementClaimed
{
    MonoBehaviour make(int typeId, Action afterClaim);
}
