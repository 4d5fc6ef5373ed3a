// Stand-in for the Unity engine's services (Application, Screen, PlayerPrefs, Debug, Resources, WWW, AndroidJavaClass/Object): host settings, a file for PlayerPrefs, no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Imitates the engine's host services for runs outside Unity. Application and Screen give
	/// fixed values that can be set, and PlayerPrefs keeps a JSON file. Debug writes to standard
	/// output, and Resources answers only what the host registered. WWW always fails, and the
	/// Android classes answer a few calls from Screen and Application.
	/// </summary>
	public enum ApplicationInstallMode
	{
		Unknown,
		Store,
		DeveloperBuild,
		Adhoc,
		Enterprise,
		Editor
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		static string dataPath = Path.Combine(Path.GetTempPath(), "unity-standin");

		public static bool isEditor { get { return false; } }
		public static ApplicationInstallMode installMode { get; set; } = ApplicationInstallMode.Store;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string version { get; set; } = "1.0";
		public static string identifier { get; set; } = "com.example.game";
		public static int targetFrameRate { get; set; } = -1;

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			// persistentDataPath is read-only in Unity, but here a host can set it; PlayerPrefs
			// then reloads from the new folder on its next use.
			set { dataPath = value; }
		}

		public static void Quit()
		{
			Engine.Quit();
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 420f;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	// Kept in <persistentDataPath>/playerprefs.json, written on every Set/Delete and on Save.
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					values = new Dictionary<string, JsonElement>();
					loadedFrom = path;
					if (File.Exists(path))
					{
						try
						{
							values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? values;
						}
						catch (Exception e)
						{
							Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
						}
					}
				}
				return values;
			}
		}

		static void Set(string key, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(value);
			Save();
		}

		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value); }

		public static string GetString(string key, string defaultValue)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}

		public static int GetInt(string key, int defaultValue)
		{
			JsonElement e;
			int v;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out v) ? v : defaultValue;
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}

	// Unity's console: every line goes to standard output.
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(Text(message)); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + Text(message)); }
		public static void LogError(object message) { Console.WriteLine("Error: " + Text(message)); }

		// as Unity's console shows it: the exception and the script frames (the reflection frames of the message call left out)
		public static void LogException(Exception exception)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder("Error: " + exception.GetType().FullName + ": " + exception.Message);
			foreach (string line in (exception.StackTrace ?? "").Split('\n'))
			{
				string l = line.TrimEnd('\r');
				if (l.Length > 0 && !l.Contains("System.Reflection.") && !l.Contains("InvokeStub_") && !l.Contains("UnityEngine.Engine."))
				{
					sb.Append(Environment.NewLine).Append(l);
				}
			}
			Console.WriteLine(sb.ToString());
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}
	}

	// Resources.Load answers what the host registered under that path (registered GameObjects are prefab assets).
	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static void Register(string path, Object asset)
		{
			GameObject go = asset as GameObject;
			if (go != null)
			{
				Engine.MakeAsset(go);
			}
			assets[path] = asset;
		}

		public static Object Load(string path)
		{
			Object asset;
			if (assets.TryGetValue(path, out asset) && asset != null)
			{
				return asset;
			}
			return null;
		}

		// a registered prefab also answers for a component type on its root, as in Unity
		public static T Load<T>(string path) where T : Object
		{
			Object asset = Load(path);
			if (asset is GameObject && typeof(Component).IsAssignableFrom(typeof(T)))
			{
				return ((GameObject)asset).GetComponent<T>();
			}
			return asset as T;
		}
	}

	// There is no network: every request is done at once and fails like an offline device's.
	public class WWW : IDisposable
	{
		readonly string requestUrl;

		public WWW(string url)
		{
			requestUrl = url;
		}

		public bool isDone { get { return true; } }
		public string error { get { return "Cannot resolve destination host"; } }
		public byte[] bytes { get { return new byte[0]; } }
		public Texture2D texture { get { return null; } }

		public static string EscapeURL(string s)
		{
			// Here spaces become %20 and escapes use upper-case hex, where Unity's EscapeURL
			// writes + and lower-case hex.
			return s == null ? null : Uri.EscapeDataString(s);
		}

		public static string UnEscapeURL(string s)
		{
			return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		public void Dispose()
		{
		}
	}

	// Answers the Android calls Helpers.cs makes: display metrics from Screen, the version name from Application.version.
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;
		readonly Dictionary<string, object> fields = new Dictionary<string, object>();

		public AndroidJavaObject(string className, params object[] args)
		{
			// The constructor arguments are ignored, and Call, Get and GetStatic answer only the
			// names handled below. Any other name throws a plain Exception, where Unity raises an
			// AndroidJavaException.
			this.className = className;
		}

		public T Call<T>(string methodName, params object[] args)
		{
			switch (methodName)
			{
				case "getWindowManager":
					return (T)(object)new AndroidJavaObject("android.view.WindowManager");
				case "getDefaultDisplay":
					return (T)(object)new AndroidJavaObject("android.view.Display");
				case "getPackageManager":
					return (T)(object)new AndroidJavaObject("android.content.pm.PackageManager");
				case "getPackageName":
					return (T)(object)Application.identifier;
				case "getPackageInfo":
					AndroidJavaObject info = new AndroidJavaObject("android.content.pm.PackageInfo");
					info.fields["versionName"] = Application.version;
					return (T)(object)info;
			}
			throw new Exception("AndroidJavaObject " + className + ": no method " + methodName);
		}

		public void Call(string methodName, params object[] args)
		{
			if (methodName == "getMetrics" && args.Length == 1 && args[0] is AndroidJavaObject)
			{
				AndroidJavaObject dm = (AndroidJavaObject)args[0];
				dm.fields["widthPixels"] = Screen.width;
				dm.fields["heightPixels"] = Screen.height;
				dm.fields["xdpi"] = Screen.dpi;
				dm.fields["ydpi"] = Screen.dpi;
				return;
			}
			throw new Exception("AndroidJavaObject " + className + ": no method " + methodName);
		}

		public T Get<T>(string fieldName)
		{
			object value;
			if (fields.TryGetValue(fieldName, out value))
			{
				return (T)value;
			}
			throw new Exception("AndroidJavaObject " + className + ": no field " + fieldName);
		}

		public T GetStatic<T>(string fieldName)
		{
			if (fieldName == "currentActivity")
			{
				return (T)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
			}
			throw new Exception("AndroidJavaObject " + className + ": no static field " + fieldName);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
