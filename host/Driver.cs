// The start: command-line settings, then the player's input (one command a line) as frames of the engine stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the game (settings, scene, Engine.StartScene) and runs one command at a time:
/// press, tap, back, pause, resume, wait, show, quit (README.md).
/// </summary>
public static class Driver
{
	public static void Start(string[] args)
	{
		// Options that take a value consume the next word through i++; such an option at the end
		// of the line gets null. An unknown option is reported and skipped, so after a misspelled
		// option its value is read as an option too: "--plyer bob" reports both words.
		for (int i = 0; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			switch (args[i])
			{
				case "--player": GooglePlayServer.PlayerId = value; i++; break;
				case "--name": GooglePlayServer.PlayerName = value; i++; break;
				case "--data": GooglePlayServer.DataFolder = value; i++; break;
				case "--link": GooglePlayServer.InviteLink = value; i++; break;
				case "--offline": Application.internetReachability = NetworkReachability.NotReachable; break;
				default: Console.WriteLine("unknown option " + args[i]); break;
			}
		}
		// Without --data, every run uses a "totem" folder in the temp path, so separate runs share
		// their data.
		if (string.IsNullOrEmpty(GooglePlayServer.DataFolder))
		{
			GooglePlayServer.DataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "totem");
		}
		// PlayerPrefs belong to a device: each signed-in player's are kept in a folder of its own.
		Application.persistentDataPath = string.IsNullOrEmpty(GooglePlayServer.PlayerId) ? GooglePlayServer.DataFolder
			: System.IO.Path.Combine(GooglePlayServer.DataFolder, "devices", GooglePlayServer.PlayerId);
		// Creates the whole chain, such as <data>/devices/<id>, and does nothing when it already
		// exists.
		System.IO.Directory.CreateDirectory(Application.persistentDataPath);
		// The game is played in landscape: the boards span x -4..3.5 and the towers stand at x ±5.55.
		Screen.width = 1920;
		Screen.height = 1080;

		SceneBuilder.Build();
		Engine.StartScene();
	}

	/// <summary>Runs one command; false when the host should end (quit, or the game quit).</summary>
	public static bool Execute(string line, bool realTime)
	{
		// Blank lines and lines starting with # run no frame; the result only reports whether the
		// game has already asked to quit.
		string[] words = Split(line);
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return !Engine.QuitRequested;
		}
		switch (words[0])
		{
			case "press":
				Press(words);
				break;
			case "tap":
				float x, y;
				// Exactly two invariant-culture numbers are screen coordinates ("tap 960 540").
				// Any other shape, such as one number, is taken as an object name.
				if (words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
					&& float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				{
					Input.SetTouch(new Vector2(x, y));
				}
				else
				{
					// Rejoins the words with single spaces, so "tap Play Button" and tap "Play
					// Button" look up the same name.
					string name = string.Join(" ", words, 1, words.Length - 1);
					GameObject target = FindTapTarget(name);
					if (target == null)
					{
						Console.WriteLine("no active object named " + name);
						// A tap that finds no target runs no frame.
						break;
					}
					Vector3 screen = ScreenPoint(target);
					Input.SetTouch(new Vector2(screen.x, screen.y));
				}
				// The touch set above is seen only in this one frame.
				Step(realTime);
				break;
			case "back":
				Input.SetKeyDown(KeyCode.Escape);
				Step(realTime);
				break;
			// pause and resume run no frame; the next command that steps sees the change.
			case "pause":
				Engine.Pause(true);
				break;
			case "resume":
				Engine.Pause(false);
				break;
			case "wait":
				// Without a number the wait lasts one second. frames = round(seconds / FrameTime):
				// with a FrameTime of 0.02, "wait 0.5" runs 25 frames, and "wait 0.001" rounds to
				// 0 frames.
				float seconds = words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 1f;
				int frames = Mathf.RoundToInt(seconds / Engine.FrameTime);
				// Stops as soon as the game asks to quit, so the rest of the wait is skipped.
				for (int i = 0; i < frames && !Engine.QuitRequested; i++)
				{
					Step(realTime);
				}
				break;
			case "show":
				Console.Write(Show());
				break;
			case "quit":
				Engine.Quit();
				return false;
			default:
				Console.WriteLine("unknown command " + words[0] + " (press, tap, back, pause, resume, wait, show, quit)");
				break;
		}
		return !Engine.QuitRequested;
	}

	/// <summary>
	/// With realTime, sleeps one frame time after each frame so commands play at game speed.
	/// Otherwise frames run back to back.
	/// </summary>
	static void Step(bool realTime)
	{
		Engine.Step();
		if (realTime)
		{
			Thread.Sleep(TimeSpan.FromSeconds(Engine.FrameTime));
		}
	}

	/// <summary>press Component.Method [args]: the public method on the active instance, args converted to its parameters.</summary>
	static void Press(string[] words)
	{
		// Exactly one dot is allowed, so a namespace-qualified name such as A.B.Method is
		// rejected.
		string[] target = words.Length > 1 ? words[1].Split('.') : new string[0];
		if (target.Length != 2)
		{
			Console.WriteLine("usage: press <Component>.<Method> [args...]");
			return;
		}
		int argCount = words.Length - 2;
		Type type = FindType(target[0]);
		MethodInfo method = null;
		if (type != null)
		{
			// Inherited public methods are included. The first method in GetMethods order whose
			// name matches and whose count fits wins, taking at least the required and at most all
			// parameters. M(int a, bool b = false) fits one or two words; of overloads that fit
			// the same count, the first one listed is used.
			foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
			{
				ParameterInfo[] ps = m.GetParameters();
				int required = 0;
				foreach (ParameterInfo p in ps)
				{
					required += p.IsOptional ? 0 : 1;
				}
				if (m.Name == target[1] && argCount >= required && argCount <= ps.Length)
				{
					method = m;
					break;
				}
			}
		}
		if (method == null)
		{
			Console.WriteLine("no public method " + words[1] + " taking " + argCount + " argument(s)");
			return;
		}
		Component instance = null;
		// Static methods are invoked with a null instance and need no component in the scene.
		if (!method.IsStatic)
		{
			instance = FindActiveComponent(type);
			if (instance == null)
			{
				Console.WriteLine("no active " + type.Name);
				return;
			}
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] values = new object[parameters.Length];
		for (int i = 0; i < parameters.Length; i++)
		{
			// Trailing parameters without a word take their declared defaults.
			values[i] = i < argCount ? Convert(words[i + 2], parameters[i].ParameterType) : parameters[i].DefaultValue;
		}
		object result = method.Invoke(instance, values);
		// A method returning IEnumerator does nothing until it is iterated, so it is started on
		// the component it was called on. A static coroutine has no instance and is not started.
		if (result is IEnumerator && instance is MonoBehaviour)
		{
			((MonoBehaviour)instance).StartCoroutine((IEnumerator)result);
		}
	}

	/// <summary>
	/// Enum names match without regard to case, and Enum.Parse also accepts numbers. Other types go
	/// through ChangeType with the invariant culture, so "1.5" is one and a half on any locale and
	/// bool accepts "true" or "False".
	/// </summary>
	static object Convert(string text, Type type)
	{
		if (type == typeof(string))
		{
			return text;
		}
		if (type.IsEnum)
		{
			return Enum.Parse(type, text, true);
		}
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	static Type FindType(string name)
	{
		// Game types are searched before engine types, so a game component hides an engine
		// component with the same simple name. Types that do not derive from Component are never
		// matched.
		foreach (Assembly assembly in new[] { typeof(GameState).Assembly, typeof(GameObject).Assembly })
		{
			foreach (Type type in assembly.GetTypes())
			{
				if (type.Name == name && typeof(Component).IsAssignableFrom(type))
				{
					return type;
				}
			}
		}
		return null;
	}

	/// <summary>The enabled instance of that type on an active scene object (the last made, e.g. a board clone).</summary>
	static Component FindActiveComponent(Type type)
	{
		// Keeps overwriting, so the last match in SceneObjects order is returned.
		Component found = null;
		foreach (GameObject go in Engine.SceneObjects)
		{
			if (!go.activeInHierarchy)
			{
				continue;
			}
			Component component = go.GetComponent(type);
			// Components that are not Behaviours, such as Transform, have no enabled flag and
			// always count.
			if (component != null && (!(component is Behaviour) || ((Behaviour)component).enabled))
			{
				found = component;
			}
		}
		return found;
	}

	/// <summary>An animal of the active board by name ("Bear", "Bear_Rig" or "Bear_Rig(Clone)"), else any active object of that name.</summary>
	static GameObject FindTapTarget(string name)
	{
		// Board animals are checked first, so "Bear" hits the active board's animal even when
		// another active object has that name.
		foreach (SortAnimal animal in BoardAnimals())
		{
			if (Matches(animal.gameObject, name))
			{
				return animal.gameObject;
			}
		}
		GameObject found = null;
		foreach (GameObject go in Engine.SceneObjects)
		{
			if (go.activeInHierarchy && Matches(go, name))
			{
				found = go;
			}
		}
		return found;
	}

	static bool Matches(GameObject go, string name)
	{
		// "Bear_Rig(Clone)" becomes "Bear_Rig" and then "Bear", so all three forms match. "_Rig"
		// is removed wherever it occurs.
		string plain = go.name.Replace("(Clone)", "");
		return go.name == name || plain == name || plain.Replace("_Rig", "") == name;
	}

	static Vector3 ScreenPoint(GameObject go)
	{
		// Uses the object's pivot position projected by the main camera, not the centre of its
		// visible bounds.
		return Camera.main.WorldToScreenPoint(go.transform.position);
	}

	/// <summary>The active animals of the active board (its protected Animals list).</summary>
	static List<SortAnimal> BoardAnimals()
	{
		List<SortAnimal> result = new List<SortAnimal>();
		// GetComponent by type also finds subclasses of DefaultBoard, which is why Show prints the
		// board's actual type name.
		DefaultBoard board = (DefaultBoard)FindActiveComponent(typeof(DefaultBoard));
		// The non-public field is looked up by its name, so renaming Animals in DefaultBoard
		// breaks this lookup.
		FieldInfo field = typeof(DefaultBoard).GetField("Animals", BindingFlags.Instance | BindingFlags.NonPublic);
		List<SortAnimal> animals = board == null ? null : field.GetValue(board) as List<SortAnimal>;
		if (animals != null)
		{
			foreach (SortAnimal animal in animals)
			{
				if (animal != null && animal.gameObject.activeInHierarchy)
				{
					result.Add(animal);
				}
			}
		}
		return result;
	}

	// ---- show ----

	/// <summary>The screen as text: GameState, every active non-empty Text, the active buttons, the board's animals, both towers.</summary>
	public static string Show()
	{
		StringBuilder sb = new StringBuilder();
		GameState gs = GameState.Instance;
		if (gs != null)
		{
			SaveGame save = gs.CurrentSaveGame;
			sb.AppendLine("screen " + gs.CurrentScreen + ", totem " + gs.CurrentTotemPosition + ", teams " + gs.LeftTeam + "/" + gs.RightTeam
				+ (save == null ? ", no save" : ", save loaded " + save.IsLoaded + ", team " + save.CurrentTeam + ", level " + save.CurrentLevel
					+ ", points " + save.CurrentPointsInThisRound + ", tribe chosen " + save.IsTribeChoosen));
			sb.AppendLine("player " + Describe(gs.Player) + ", other player " + Describe(gs.OtherPlayer));
		}
		foreach (GameObject go in Engine.SceneObjects)
		{
			Text text = go.activeInHierarchy ? go.GetComponent<Text>() : null;
			if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
			{
				// Line breaks are escaped so each text stays on one output line.
				sb.AppendLine("  " + PathOf(go) + ": \"" + text.text.Replace("\n", "\\n").Replace("\r", "") + "\"");
			}
		}
		// The active buttons (a locked one cannot be pressed), so dialogs and locked menus show too.
		StringBuilder buttons = new StringBuilder();
		foreach (GameObject go in Engine.SceneObjects)
		{
			Button button = go.activeInHierarchy ? go.GetComponent<Button>() : null;
			if (button != null && button.enabled)
			{
				buttons.Append(" " + go.name + (button.interactable ? "" : "(locked)"));
			}
		}
		sb.AppendLine("buttons:" + buttons);
		DefaultBoard board = (DefaultBoard)FindActiveComponent(typeof(DefaultBoard));
		if (board != null)
		{
			sb.AppendLine("board " + board.GetType().Name + ":");
			foreach (SortAnimal animal in BoardAnimals())
			{
				Vector3 screen = ScreenPoint(animal.gameObject);
				// Screen coordinates are rounded to whole pixels and formatted with the invariant
				// culture, ready to pass to "tap x y".
				sb.AppendLine("  " + DescribeAnimal(animal.gameObject) + (animal.IsMatch ? " match" : "")
					+ string.Format(CultureInfo.InvariantCulture, " at {0:0} {1:0}", screen.x, screen.y));
			}
		}
		// Towers are listed even when their object is inactive. Only active slots that hold a
		// SortAnimal are printed, with "(Clone)" removed from the name.
		foreach (GameObject go in Engine.SceneObjects)
		{
			TotemSlots totem = go.GetComponent<TotemSlots>();
			if (totem == null)
			{
				continue;
			}
			StringBuilder line = new StringBuilder("tower " + totem.CurrentTotemSide + ":");
			foreach (GameObject slot in totem.Slots)
			{
				if (slot != null && slot.activeInHierarchy && slot.GetComponent<SortAnimal>() != null)
				{
					line.Append(" " + slot.name.Replace("(Clone)", "") + "(" + Weight(slot) + ")");
				}
			}
			sb.AppendLine(line.ToString());
		}
		return sb.ToString();
	}

	static string Describe(MultiplayerInitPackage player)
	{
		return player == null ? "none" : player.PlayerName + " (" + player.PlayerId + ", " + player.CurrentTeam + ", level " + player.CurrentLevel + ")";
	}

	static string DescribeAnimal(GameObject animal)
	{
		AnimalPlayerSide side = animal.GetComponent<AnimalPlayerSide>();
		return animal.name + " side " + (side == null ? "-" : side.CurrentSide.ToString()) + " weight " + Weight(animal);
	}

	static string Weight(GameObject animal)
	{
		AnimalWeight weight = animal.GetComponent<AnimalWeight>();
		return weight == null ? "-" : weight.Weight.ToString();
	}

	static string PathOf(GameObject go)
	{
		string path = go.name;
		// Walks up the parents, giving a path such as "Canvas/Menu/Title".
		for (Transform t = go.transform.parent; t != null; t = t.parent)
		{
			path = t.name + "/" + path;
		}
		return path;
	}

	/// <summary>Words split on spaces; double quotes keep spaces inside one word.</summary>
	static string[] Split(string line)
	{
		List<string> words = new List<string>();
		StringBuilder word = null;
		bool quoted = false;
		// Only spaces separate words; tabs stay inside a word. A quote also starts a word, so ""
		// gives an empty word. Quotes inside a word are dropped: a"b c"d becomes the single word
		// "ab cd". An unclosed quote runs to the end of the line.
		foreach (char c in line.Trim())
		{
			if (c == '"')
			{
				quoted = !quoted;
				word = word ?? new StringBuilder();
			}
			else if (c == ' ' && !quoted)
			{
				if (word != null)
				{
					words.Add(word.ToString());
				}
				word = null;
			}
			else
			{
				(word = word ?? new StringBuilder()).Append(c);
			}
		}
		if (word != null)
		{
			words.Add(word.ToString());
		}
		return words.ToArray();
	}
}
