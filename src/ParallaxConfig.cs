using UnityEngine;

public class ParallaxConfig {


	/// <summary>
	/// Offset and anchor are in the same units as the layer positions. The anchor is the y position
	/// that scaling pivots on.
	/// </summary>
	public static float background_offset = 200; //how far to move background in response to viewport move
	public static float background_anchor = -800; //anchor background for scaling (y-position to scale is anchored to)
	
	public static float midground_close_offset = 0;
	public static float midground_close_anchor = 0;
	
	public static float midground_far_offset = 0;
	public static float midground_far_anchor = 0; //used for scaling
	
	/// <summary>
	/// Close layers move faster than far ones: 8, 4 and 1 give the depth effect.
	/// </summary>
	public static float midground_close_move_speed = 8;
	public static float midground_far_move_speed = 4;
	public static float background_move_speed = 1;

	
	public static float midground_close_zoom_factor = 0.02f;
	public static float midground_far_zoom_factor = 0.02f;
	/// <summary>
	/// Negative, so the background scales opposite to the midgrounds when zooming.
	/// </summary>
	public static float background_zoom_factor = -0.05f;

	public static float bgContainer_offset;
	
	//GameObjects
	public static GameObject background;
	public static GameObject midground_far;
	public static GameObject midground_close; //game objects are moved to reflect changes
	
	//Setup call
	public static void config(Main main){
	}


}
