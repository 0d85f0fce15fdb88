/*
 * Contract whose make method takes a callback receiving a bool answer.
 */
using System;

internal interface IRatingAnswer
{
    void make(Action<bool> afterAnswer);
}
