/*
 * Declares a fixed list of bot player names, each with an explicit integer value from 0 to 49 in
 * declaration order; the component itself holds no fields or behaviour.
 */
using UnityEngine;

public class BotData : MonoBehaviour {

	public enum BotPlayers
	{
		Sunnyboy19=0,
		Fetzi=1,
		HoneyBunny=2,
		Belenus=3,
		Scotty=4,
		Celestino=5,
		Minister=6,
		Rayna=7,
		Antonin=8,
		Michelangela=9,
		Patricija=10,
		Duuude=11,
		Czeslaw=12,
		Iron=13,
		BambangBAM=14,
		Chantal=15,
		Prince=16,
		UnknownMRX=17,
		BurningDesert=18,
		RavenClaw=19,
		Odilia=20,
		Arthur=21,
		Baldwin=22,
		Yevgeniy=23,
		Belinda=24,
		Glen=25,
		Sigrun=26,
		Pepin=27,
		Stefania=28,
		Emanuel=29,
		Eddi=30,
		Sofia=31,
		Mallory=32,
		Ertan=33,
		Snorre=34,
		August=35,
		Henrike=36,
		Pedro=37,
		Amelia=38,
		Nanananana=39,
		Helgi=40,
		Pearle=41,
		Martina=42,
		Soeren=43,
		Erich=44,
		Gerhard=45,
		Jenny=46,
		Johann=47,
		Lilli=48,
		Maria=49
	}

}
