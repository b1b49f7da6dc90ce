// Stand-in for the Unity engine: objects, components and the scenes that hold them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		/// <summary>
		/// Handles only a GameObject and at once, and the object stays usable; Unity also destroys
		/// components and, after the frame, makes a destroyed object compare equal to null.
		/// </summary>
		public static void Destroy(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null && go.scene != null)
			{
				go.scene.roots.Remove(go);
				go.scene = null;
			}
		}

		/// <summary>Clones a GameObject with copies of its components into the active scene.</summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = (GameObject)original;
			GameObject copy = new GameObject(source.name + "(Clone)");
			copy.components.Clear();
			foreach (Component c in source.components)
			{
				Component clone = c.Copy();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

		/// <summary>
		/// A shallow copy, so a clone shares reference fields such as LineRenderer.positions with
		/// its original, whereas a Unity clone gets its own.
		/// </summary>
		internal Component Copy() { return (Component)MemberwiseClone(); }
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour { }

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal SceneManagement.Scene scene;

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			scene = SceneManagement.SceneManager.GetActiveScene();
			scene.roots.Add(this);
		}

		public Transform transform { get { return GetComponent<Transform>(); } }

		/// <summary>A UI component turns the object's Transform into a RectTransform, as in Unity.</summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			if (c is UI.Graphic || c is UI.Selectable)
			{
				Transform old = transform;
				if (!(old is RectTransform))
				{
					RectTransform rt = new RectTransform();
					rt.gameObject = this;
					rt.position = old.position;
					rt.rotation = old.rotation;
					rt.localScale = old.localScale;
					components[components.IndexOf(old)] = rt;
				}
			}
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in components)
			{
				if (c is T) return (T)c;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
			{
				for (Type t = c.GetType(); t != null; t = t.BaseType)
				{
					if (t.Name == type) return c;
				}
			}
			return null;
		}
	}

	public class Transform : Component
	{
		public Vector3 position { get; set; }
		public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
		public Quaternion rotation { get; set; } = Quaternion.identity;
	}

	public class RectTransform : Transform { }

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[2];
		public Color startColor = Color.white, endColor = Color.white;

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }

		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5;

		/// <summary>Orthographic mapping: the screen centre is the camera's position and half the
		/// screen height spans orthographicSize world units.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unitsPerPixel = orthographicSize / (Screen.height / 2f);
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
		}
	}

	public class AudioSource : Behaviour
	{
		/// <summary>
		/// Prints the object's name where Unity would play a sound.
		/// </summary>
		public void Play() { Console.WriteLine("sound: " + gameObject.name); }
	}

	public class Canvas : Behaviour { }

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
	}
}

namespace UnityEngine.SceneManagement
{
	public class Scene
	{
		internal readonly List<GameObject> roots = new List<GameObject>();

		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static Scene active = new Scene();

		/// <summary>The scene that LoadScene asked for, which the host loads after the frame.</summary>
		public static string requestedScene;

		public static Scene GetActiveScene() { return active; }

		public static Scene CreateScene(string sceneName) { return new Scene { name = sceneName }; }

		public static void SetActiveScene(Scene scene) { active = scene; }

		public static void LoadScene(string sceneName) { requestedScene = sceneName; }
	}
}
