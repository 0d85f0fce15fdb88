/*
 * Pairs a static texture dictionary with a LoadImage method that returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class EditorImageLoader
{
    public static Dictionary<string, Texture2D> Images = new Dictionary<string, Texture2D>();
    
    public static Texture2D LoadImage( string image )
    {
        return null;
    }
}
