/*
 * Represents a width:height ratio as small whole numbers, built either from pixel sizes or by
 * parsing text such as "16:9", and compared by value.
 */
using UnityEngine;
using MiniJSON;
using System;

public class AspectRatio{
	public int width;
	public int height;
	
	/// <summary>
	/// Finds the smallest height that makes the width whole to two decimals. For example, 1920×1080
	/// gives 1.777…, which first rounds to a whole 16.00 at count 9, so the result is 16:9.
	/// </summary>
	public AspectRatio(int x, int y){
		float ratioTemp = (float)x / (float)y;
		
		int count = 0;
		while (true){
			count++;
			if(Math.Round(ratioTemp*count, 2) == Mathf.RoundToInt(ratioTemp*count)) break;
		}
		
		width = (int)Math.Round(ratioTemp * count, 2);
		height = count;
	}
	
	public AspectRatio(string ratio){
		string[] split = ratio.Split(Convert.ToChar(":"));
		width = Convert.ToInt32(split[0]);
		height = Convert.ToInt32(split[1]);
	}
	
	public override bool Equals (object obj){
		AspectRatio ratio = obj as AspectRatio;
		if(ratio == null) return false;
		if(width == ratio.width && height == ratio.height) return true;
		return false;
	}
	
	/// <summary>
	/// Built from width and height, as Equals compares, so equal ratios hash alike.
	/// </summary>
	public override int GetHashCode ()
	{
		return width * 31 + height;
	}
}
