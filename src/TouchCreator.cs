using UnityEngine;

/// <summary>
/// Holds the fields of a fake touch for InputHelper and builds the Touch from them.
/// </summary>
public class TouchCreator {
	public TouchPhase phase;
	public Vector2 deltaPosition;
	public Vector2 position;
	public int fingerId;

	public Touch Create() {
		return new Touch { phase = phase, deltaPosition = deltaPosition, position = position, fingerId = fingerId };
	}
}
