/*
 * Hosts one scene script at a time. Load makes a fresh active scene, a camera object holding the
 * script listed for that scene, and a new object for each public GameObject or component field,
 * then calls Awake. Frame calls Start once before the first Update, moves Time.time on by one
 * frame, and then loads any scene that LoadScene asked for during that frame. Touch, Click and Set
 * feed input, Run turns a text command into one of these calls, and Print writes what the scene
 * shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the Unity engine's part: builds each scene's objects, runs the frame loop, feeds touches
/// and clicks to the scene's script and prints what the screen would show.
/// </summary>
public class ScenePlayer
{
	/// <summary>
	/// Load looks the script type up here, so a scene name not listed, including one asked for
	/// through LoadScene, makes it throw KeyNotFoundException.
	/// </summary>
	static readonly Dictionary<string, Type> SceneScripts = new Dictionary<string, Type>
	{
		{ "MainMenuScene", typeof(MainMenuScript) },
		{ "ChallengesMenuScene", typeof(ChallengesMenuScript) },
		{ "FreestyleMenuScene", typeof(FreestyleMenuScript) },
	};

	/// <summary>Which Button field the scene wires to each method that a click calls.</summary>
	static readonly Dictionary<string, string> ButtonOf = new Dictionary<string, string>
	{
		{ "ResetLevels", "ButReset" }, { "UnlockLevels", "ButUnlock" }, { "LoadHS", "ButHighScore" },
		{ "OnClickButAddRoller", "ButtonAddRoller" }, { "OnClickButAddPin", "ButtonAddPin" },
		{ "OnClickButIncreaseLoad", "ButtonIncreaseLoad" }, { "OnClickButStart", "ButtonStart" },
		{ "OnClickButUndo", "ButUndo" }, { "OnClickButRedo", "ButRedo" }, { "OnClickButNew", "ButNew" },
	};

	static ScenePlayer()
	{
		// Adds OnClickCh1 to OnClickCh24, wired to buttons B1 to B24, so a challenge click is
		// refused while its button is not interactable.
		for (int k = 1; k <= 24; k++) ButtonOf["OnClickCh" + k] = "B" + k;
	}

	readonly TextWriter output;
	/// <summary>
	/// True once Start has run in the current scene; Load clears it, so the next Frame or Click
	/// runs Start first.
	/// </summary>
	bool started;

	public MonoBehaviour Script { get; private set; }
	/// <summary>
	/// Set by the Application.quitting handler; once true, Frames stops, no requested scene is
	/// loaded and Run returns false.
	/// </summary>
	public bool Quit { get; private set; }

	public ScenePlayer(TextWriter output)
	{
		this.output = output;
		// With the camera's default orthographic size of 5, this 800 by 480 screen makes one pixel
		// 5 / 240 of a world unit, and pixel (400, 240) maps to the camera's x and y.
		Screen.width = 800;
		Screen.height = 480;
		Application.quitting += () => Quit = true;
		Load("MainMenuScene");
	}

	public Camera Camera { get { return Script.GetComponent<Camera>(); } }

	/// <summary>
	/// A name that is not a public field gives a null FieldInfo, and then a NullReferenceException.
	/// </summary>
	public object Field(string name) { return Script.GetType().GetField(name).GetValue(Script); }

	public T Field<T>(string name) { return (T)Field(name); }

	/// <summary>A camera object holding the scene's script, and an object for every field that
	/// holds a GameObject or a component.</summary>
	public void Load(string sceneName)
	{
		// The scene is made active before any object is created, because each new GameObject adds
		// itself to the active scene.
		SceneManager.SetActiveScene(SceneManager.CreateScene(sceneName));
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 0, -10);
		Script = (MonoBehaviour)Add(camera, SceneScripts[sceneName]);
		foreach (FieldInfo f in Script.GetType().GetFields())
		{
			if (f.FieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(f.FieldType)) continue;
			GameObject go = new GameObject(f.Name);
			Component c = f.FieldType == typeof(GameObject) ? null : Add(go, f.FieldType);
			// Every object gets a CanvasGroup and a SpriteRenderer unless its field already is
			// one, so scripts can fade or tint any of them and Print can read the alpha of each
			// image.
			if (go.GetComponent<CanvasGroup>() == null) go.AddComponent<CanvasGroup>();
			if (go.GetComponent<SpriteRenderer>() == null) go.AddComponent<SpriteRenderer>();
			// The starting state the scripts expect: reset and unlock buttons disabled, SlowMotion
			// at 1 and OptionsBox invisible.
			if (f.Name == "ButReset" || f.Name == "ButUnlock") ((Button)c).interactable = false;
			if (f.Name == "SlowMotion") ((Scrollbar)c).value = 1;
			if (f.Name == "OptionsBox") go.GetComponent<CanvasGroup>().alpha = 0;
			f.SetValue(Script, (object)c ?? go);
		}
		started = false;
		// Awake runs at once inside Load, before any frame; Start waits for the first Frame.
		Invoke("Awake");
	}

	static Component Add(GameObject go, Type type)
	{
		return (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(go, null);
	}

	void Invoke(string method)
	{
		// Public and non-public methods are both found and called with no arguments; a script
		// without the method is skipped without error.
		MethodInfo m = Script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (m != null) m.Invoke(Script, null);
	}

	/// <summary>Start before the first Update; a LoadScene takes effect after the frame.</summary>
	public void Frame()
	{
		if (!started)
		{
			started = true;
			Invoke("Start");
		}
		Invoke("Update");
		// Example: with targetFrameRate 60 each frame adds 1/60 second; at its default of -1 it
		// adds 1/30.
		Time.time += 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
		string next = SceneManager.requestedScene;
		// The request is cleared before Load, so one made in the new scene's Awake survives to the
		// end of the next frame.
		SceneManager.requestedScene = null;
		if (next != null && !Quit) Load(next);
	}

	public void Frames(int n)
	{
		for (int i = 0; i < n && !Quit; i++) Frame();
	}

	/// <summary>One or two fingers at screen pixels for one frame.</summary>
	public void Touch(TouchPhase phase, int taps, params Vector2[] fingers)
	{
		// Every finger shares the phase and tap count, and the array is emptied afterwards so
		// later frames see no touch.
		Input.touches = fingers.Select(p => new Touch { position = p, phase = phase, tapCount = taps }).ToArray();
		Frame();
		Input.touches = new Touch[0];
	}

	/// <summary>A click reaches a scene only once its first frame has been shown.</summary>
	public void Click(string method)
	{
		// An unstarted scene first gets one frame, so Start and one Update run before the handler.
		if (!started) Frame();
		string button;
		// Only methods listed in ButtonOf are checked; if the script lacks the named button field,
		// f is null and the click goes through.
		FieldInfo f = ButtonOf.TryGetValue(method, out button) ? Script.GetType().GetField(button) : null;
		if (f != null && !((Button)f.GetValue(Script)).interactable)
		{
			output.WriteLine(button + " is disabled");
			return;
		}
		// Unlike Invoke, only public methods can be clicked, and a missing one is reported on the
		// output instead of throwing.
		MethodInfo m = Script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public);
		if (m == null) output.WriteLine("no " + method + " in " + SceneManager.GetActiveScene().name);
		else m.Invoke(Script, null);
	}

	public void Set(string field, string value)
	{
		// Only the component's value changes, and no script handler runs; other field types are
		// left alone without notice.
		object c = Field(field);
		if (c is Toggle) ((Toggle)c).isOn = bool.Parse(value);
		else if (c is Dropdown) ((Dropdown)c).value = int.Parse(value);
		else if (c is Scrollbar) ((Scrollbar)c).value = float.Parse(value, CultureInfo.InvariantCulture);
	}

	/// <summary>Runs one command line; false once the program should end.</summary>
	public bool Run(string line)
	{
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return !Quit;
		switch (w[0])
		{
			case "frames": Frames(int.Parse(w[1])); break;
			case "click": Click(w[1]); break;
			case "set": Set(w[1], w[2]); break;
			case "print": Print(); break;
			case "quit": return false;
			case "touch":
				int taps = 1;
				// For "touch Stationary 100 100 200 200 taps 4", n is 6, pairs are read from
				// indexes 2 and 4, giving fingers (100, 100) and (200, 200) with tapCount 4. Index
				// 0 holds the command, so n > 0 means "taps" was found, and an unpaired last
				// number is dropped by the i + 1 < end test.
				int n = Array.IndexOf(w, "taps");
				if (n > 0) taps = int.Parse(w[n + 1]);
				int end = n > 0 ? n : w.Length;
				List<Vector2> fingers = new List<Vector2>();
				for (int i = 2; i + 1 < end; i += 2) fingers.Add(new Vector2(float.Parse(w[i], CultureInfo.InvariantCulture), float.Parse(w[i + 1], CultureInfo.InvariantCulture)));
				Touch((TouchPhase)Enum.Parse(typeof(TouchPhase), w[1]), taps, fingers.ToArray());
				break;
			default: output.WriteLine("unknown command: " + w[0]); break;
		}
		return !Quit;
	}

	public void Print()
	{
		List<string> disabled = new List<string>(), images = new List<string>();
		output.WriteLine("[" + SceneManager.GetActiveScene().name + "] canvas " + F(Field<Canvas>("myCanvas").GetComponent<CanvasGroup>().alpha)
			+ " camera " + F(Camera.orthographicSize) + " at " + V(Camera.transform.position));
		foreach (FieldInfo f in Script.GetType().GetFields())
		{
			object v = f.GetValue(Script);
			// A Text is printed only when it is non-empty and its alpha is above 0; its line
			// breaks become " / ".
			if (v is Text && ((Text)v).text != "" && ((Text)v).color.a > 0) output.WriteLine(f.Name + ": " + ((Text)v).text.Replace("\n", " / "));
			if (v is Button && !((Button)v).interactable) disabled.Add(f.Name);
			if (v is Image)
			{
				Image img = (Image)v;
				// An image counts as shown only with colour alpha and CanvasGroup alpha above 0
				// and a non-zero x scale, so an image scaled to zero width is left out.
				if (img.color.a > 0 && img.GetComponent<CanvasGroup>().alpha > 0 && img.transform.localScale.x != 0) images.Add(f.Name);
			}
			if (v is List<GameObject>)
			{
				List<GameObject> sprites = (List<GameObject>)v;
				for (int i = 0; i < sprites.Count; i++)
				{
					SpriteRenderer r = sprites[i].GetComponent<SpriteRenderer>();
					Transform t = sprites[i].transform;
					if (!r.enabled || r.color.a == 0) continue;
					// A rotation about z alone is (0, 0, sin(θ/2), cos(θ/2)), so 2·atan2(z, w)
					// gives θ back: Euler(0, 0, 90) has z = w ≈ 0.707, atan2 gives 45 and the
					// angle prints as 90.
					float angle = 2 * Mathf.Atan2(t.rotation.z, t.rotation.w) * Mathf.Rad2Deg;
					output.WriteLine(f.Name + "[" + i + "] at " + V(t.position) + " scale " + V(t.localScale) + " angle " + angle.ToString("0", CultureInfo.InvariantCulture)
						+ " colour #" + Hex(r.color.r) + Hex(r.color.g) + Hex(r.color.b) + Hex(r.color.a));
				}
			}
		}
		if (disabled.Count > 0) output.WriteLine("disabled: " + string.Join(" ", disabled));
		if (images.Count > 0) output.WriteLine("shown: " + string.Join(" ", images));
	}

	static string F(float f) { return f.ToString("0.00", CultureInfo.InvariantCulture); }
	static string V(Vector3 v) { return "(" + F(v.x) + ", " + F(v.y) + ")"; }
	/// <summary>
	/// Example: a channel of 1 prints FF and 0.5 rounds to 128, printing 80.
	/// </summary>
	static string Hex(float c) { return ((int)Math.Round(c * 255)).ToString("X2"); }
}
