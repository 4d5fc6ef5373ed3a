using UnityEngine;

/// <summary>
/// The side an animal belongs to: Left is the local player, Right the opponent (AI, peer or the
/// second local player), Middle the centre or a draw, None no side or no winner.
/// </summary>
public class AnimalPlayerSide : MonoBehaviour
{
	public enum Side
	{
		Left = 0,
		Right = 1,
		Middle = 2,
		None = 3
	}

	public Side CurrentSide;
}
