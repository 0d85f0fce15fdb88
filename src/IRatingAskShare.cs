/*
 * Contract whose make method takes a callback receiving a RatingGet.ShareResponse.
 */
using System;

internal interface IRatingAskShare
{
    void make(Action<RatingGet.ShareResponse> whenToShare);
}
