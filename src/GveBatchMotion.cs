using UnityEngine;
using System.Collections;


public class GveBatchMotion {
	public const float Fps = 30;
	// Starting orientation
	public static readonly Vector2 Forward = new Vector2(0,1);

	public static readonly string[] Names = {
	};
	// X,Z relative to initial position (0,0)
	public static readonly float[][] Positions = {
	};
	// rotation degrees relative to initial orientation on XZ plane
	public static readonly float[][] Rotations = {
	};
}
