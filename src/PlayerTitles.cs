using UnityEngine;

/// <summary>
/// The league titles by level. PlayerTitle entries are term prefixes: the shown term is the prefix,
/// "." and the team, e.g. "Title.Hunter.Maya". Callers clamp the level to 0..5.
/// </summary>
public static class PlayerTitles
{
	public static readonly string[] PlayerTitle =
	{
		"Title.Novice",
		"Title.Apprentice",
		"Title.Hunter",
		"Title.Warrior",
		"Title.Shaman",
		"Title.Chief"
	};

	/// <summary>
	/// Achievement ids indexed by the level reached. Levels have no upper bound, so every level
	/// from 5 up gives the last title's achievement.
	/// </summary>
	public static readonly LevelTable PlayerTitleAchievements = new LevelTable(new string[]
	{
		"YOUR_NOVICE_ACHIEVEMENT_ID",
		"YOUR_APPRENTICE_ACHIEVEMENT_ID",
		"YOUR_HUNTER_ACHIEVEMENT_ID",
		"YOUR_WARRIOR_ACHIEVEMENT_ID",
		"YOUR_SHAMAN_ACHIEVEMENT_ID",
		"YOUR_CHIEF_ACHIEVEMENT_ID"
	});

	public class LevelTable
	{
		private string[] entries;

		public LevelTable(string[] entries)
		{
			this.entries = entries;
		}

		public string this[int level]
		{
			get
			{
				return entries[Mathf.Clamp(level, 0, entries.Length - 1)];
			}
		}
	}
}
