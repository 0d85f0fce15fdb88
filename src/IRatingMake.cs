/*
 * Contract whose make method takes a callback that receives an int.
 */
using System;

internal interface IRatingMake
{
    void make(Action<int> afterMake);
}
