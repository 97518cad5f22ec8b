using UnityEngine;

/// <summary>
/// Animation info for one animation (usually per character)
/// </summary>
[System.Serializable]
public struct AnimationInfo
{
	/// <summary>
	/// The sprite sheet for this animation
	/// </summary>
	public Texture2D Sheet;

	/// <summary>
	/// The number of frames per row in the sprite sheet
	/// </summary>
	public int Frames;

	/// <summary>
	/// Public fields on a System.Serializable struct, so Unity serializes them and shows them in
	/// the inspector.
	/// </summary>
	public Vector2 Offset;
		
	public string Name;
}
