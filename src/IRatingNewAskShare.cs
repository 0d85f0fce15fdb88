/*
 * Contract whose make method takes a callback receiving a RatingGetNew.ShareResponse.
 */
using System;

internal interface IRatingNewAskShare
{
    void make(Action<RatingGetNew.ShareResponse> whenToShare);
}
