using UnityEngine;

/// <summary>
/// Plays the game's sound effects on one AudioSource. Sound on/off is AudioListener.pause
/// (OptionController), so there is no mute here.
/// </summary>
public class SoundController : MonoBehaviour
{
	public static SoundController Instance;

	public AudioSource SoundSource;

	public AudioClip AchievementUnlockSound;
	public AudioClip AnimalShiftSound;
	public AudioClip AnimalSmashedSound;
	public AudioClip BoardStartSound;
	public AudioClip PlayerSearchSound;
	public AudioClip PlayerFoundSound;
	public AudioClip PowerbarRiseSound;
	public AudioClip TimeTowerScreenSound;

	// Balance sounds by weight, in the bands MeterAnimator animates.
	public AudioClip BalanceLightSound;
	public AudioClip BalanceSomeSound;
	public AudioClip BalanceMediumSound;
	public AudioClip BalanceHeavySound;
	public AudioClip BalanceMonstrousSound;
	public AudioClip BalanceWhaleSound;

	public AudioClip[] MaskSounds;

	// Own generator, so the mask sounds don't use up UnityEngine.Random, which the boards seed.
	private System.Random maskSoundRandom = new System.Random();

	void Awake()
	{
		Instance = this;
	}

	public void PlayAchievementUnlockSound()
	{
		Play(AchievementUnlockSound);
	}

	public void PlayAnimalShiftSound()
	{
		Play(AnimalShiftSound);
	}

	public void PlayAnimalSmashedSound()
	{
		Play(AnimalSmashedSound);
	}

	/// <summary>
	/// weight is the animal's weight, 0 to 17.
	/// </summary>
	public void PlayBalanceSound(int weight)
	{
		if (weight == 17)
			Play(BalanceWhaleSound);
		else if (weight >= 14)
			Play(BalanceMonstrousSound);
		else if (weight >= 10)
			Play(BalanceHeavySound);
		else if (weight >= 7)
			Play(BalanceMediumSound);
		else if (weight >= 5)
			Play(BalanceSomeSound);
		else
			Play(BalanceLightSound);
	}

	public void PlayBoardStartSound()
	{
		Play(BoardStartSound);
	}

	public void PlayPlayerSearchSound()
	{
		Play(PlayerSearchSound);
	}

	public void PlayPlayerFoundSound()
	{
		Play(PlayerFoundSound);
	}

	public void PlayPowerbarRiseSound()
	{
		Play(PowerbarRiseSound);
	}

	public void PlayRandomMaskSound()
	{
		if (MaskSounds == null || MaskSounds.Length == 0)
			return;

		Play(MaskSounds[maskSoundRandom.Next(MaskSounds.Length)]);
	}

	public void PlayTimeTowerScreenSound()
	{
		Play(TimeTowerScreenSound);
	}

	private void Play(AudioClip clip)
	{
		if (clip == null)
			return;

		SoundSource.PlayOneShot(clip);
	}
}
