// Stand-in for the Unity engine, which can't be had here: not Unity, only the members that the game's
// scripts and the example call, doing that plain work (objects, components, a parent tree, keys, a log).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class GameObject
	{
		// Every object made, newest last: Find looks from the newest, so it finds the scene built last.
		private static List<GameObject> _objects = new List<GameObject>();
		private List<Component>         _components = new List<Component>();
		public string                   name;
		public Transform                transform;
		public bool                     activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			_objects.Add(this);
		}
		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public static GameObject Find(string name)
		{
			return _objects.LastOrDefault(o => o.name == name && o.activeInHierarchy);
		}
		public void SetActive(bool value)
		{
			activeSelf = value;
		}
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			_components.Add(component);
			return component;
		}
		public T GetComponent<T>()
		{
			return _components.OfType<T>().FirstOrDefault();
		}
	}

	public class Component
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component, IEnumerable
	{
		private List<Transform> _children = new List<Transform>();
		public Transform        parent { get; private set; }
		public Vector3          localScale = new Vector3(1f, 1f, 1f);

		public void SetParent(Transform newParent)
		{
			parent = newParent;
			newParent._children.Add(this);
		}
		public IEnumerator GetEnumerator()
		{
			return _children.GetEnumerator();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class Sprite
	{
		public string name;
	}

	public class AudioClip
	{
		public string name;
	}

	// Plays nothing: a played clip is written out, unless its volume is 0.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool      loop;
		public float     volume = 1f;
		public bool      isPlaying;

		public void Play()
		{
			isPlaying = true;
			if (volume > 0f) {
				Debug.Log("sound: " + clip.name);
			}
		}
		public void Stop()
		{
			isPlaying = false;
		}
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public enum KeyCode
	{
		Escape = 27
	}

	// The engine sets what a key did in this frame; here the example does.
	public static class Input
	{
		public static KeyCode? keyDown;
		public static KeyCode? keyUp;

		public static bool GetKeyDown(KeyCode key)
		{
			return keyDown == key;
		}
		public static bool GetKeyUp(KeyCode key)
		{
			return keyUp == key;
		}
	}

	public enum RuntimePlatform
	{
		LinuxPlayer,
		Android
	}

	public static class Application
	{
		public static event Action quitting;
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string persistentDataPath { get { return Environment.CurrentDirectory; } }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quitting?.Invoke();
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Random
	{
		private static System.Random _random = new System.Random();

		// From min up to max - 1, as Unity's integer Range.
		public static int Range(int min, int max)
		{
			return _random.Next(min, max);
		}
	}
}

namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		public Sprite sprite;
		public Color  color = new Color(1f, 1f, 1f, 1f);

		public bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}
	}

	public class Text : Behaviour
	{
		public string text;
	}

	public class Button : Behaviour
	{
		public bool interactable = true;
	}

	public class Outline : Behaviour
	{
	}
}
