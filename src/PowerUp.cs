using UnityEngine;

/// <summary>
/// A power-up held or used by one side. Instances compare by reference, so the boards apply each
/// one only once.
/// </summary>
public class PowerUp
{
	/// <summary>
	/// Sent over the network and stored in turn-based match data as int, and TotemPower indexes
	/// its sprites in this order, so the values must not change.
	/// </summary>
	public enum PowerUpType
	{
		None = 0,
		Freeze = 1,
		Plopp = 2,
		Time = 3,
		ChangeTower = 4,
		Transform = 5
	}

	public PowerUpType PowerType;

	public AnimalPlayerSide.Side PlayerSide;

	/// <summary>
	/// Further board rounds the power-up stays active; StartPowerUps counts it down.
	/// </summary>
	public int RoundsActive;

	private static readonly PowerUpType[] challengePowerUps = { PowerUpType.Freeze, PowerUpType.Plopp, PowerUpType.Transform };

	private static readonly PowerUpType[] allPowerUps = { PowerUpType.Freeze, PowerUpType.Plopp, PowerUpType.Time, PowerUpType.ChangeTower, PowerUpType.Transform };

	/// <summary>
	/// A new power-up of a type the screen's board handles: the challenge board knows Freeze,
	/// Plopp and Transform, the sort board all five. Drawn with Helpers.PowerUpRandom, so a board
	/// seed repeats the sequence.
	/// </summary>
	public static PowerUp GetRandomPowerUp(GameState.GameScreen screen)
	{
		PowerUpType[] types = allPowerUps;
		if (screen == GameState.GameScreen.Challenge || screen == GameState.GameScreen.NetworkChallengeChallenger || screen == GameState.GameScreen.NetworkChallengeChallenged)
		{
			types = challengePowerUps;
		}

		PowerUp powerUp = new PowerUp();
		powerUp.PowerType = types[Helpers.PowerUpRandom.Next(types.Length)];
		return powerUp;
	}
}
