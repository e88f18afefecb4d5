using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

// The listener bus that EventsManager, HudEventsManager and InputsManager share.
// A listener is a Component and the name of an event; Dispatch calls the listener's
// method named like the event (private or not), with the sender as its one parameter,
// or with no parameter when the method has none. A listener without such a method is skipped.
// Each bus is its own singleton, living on a DontDestroyOnLoad GameObject made on first use.
public class ListenersManager<T> : Singleton<T> where T : ListenersManager<T>
{
	private class _Listener
	{
		public Component listener;
		public string eventName;

		public _Listener(Component comp, string evName)
		{
			listener = comp;
			eventName = evName;
		}

		public bool Matches(Component comp, string evName)
		{
			return object.ReferenceEquals(listener, comp) && eventName == evName;
		}
	}

	private List<_Listener> _listeners = new List<_Listener>();

	public void AddListener(Component listener, string eventName)
	{
		if (_indexOf(listener, eventName) >= 0)
		{
			// already listening : one call per dispatch
			return;
		}

		_listeners.Add(new _Listener(listener, eventName));
	}

	public void RemoveListener(Component listener, string eventName)
	{
		for (int i = _listeners.Count - 1; i >= 0; i--)
		{
			if (_listeners[i].Matches(listener, eventName))
			{
				_listeners.RemoveAt(i);
			}
		}
	}

	public void Dispatch(Component sender, string eventName)
	{
		// handlers may add or remove listeners : work on a copy
		List<_Listener> targets = new List<_Listener>();
		foreach (_Listener l in _listeners)
		{
			if (l.eventName == eventName)
			{
				targets.Add(l);
			}
		}

		foreach (_Listener l in targets)
		{
			// destroyed listener
			if (!l.listener)
			{
				continue;
			}

			// removed by a handler called before it
			if (!_listeners.Contains(l))
			{
				continue;
			}

			_callHandler(l.listener, eventName, sender);
		}
	}

	// Drop the listeners whose component has been destroyed (scene changes).
	public void RemoveRedundancies()
	{
		for (int i = _listeners.Count - 1; i >= 0; i--)
		{
			if (!_listeners[i].listener)
			{
				_listeners.RemoveAt(i);
			}
		}
	}

	private int _indexOf(Component listener, string eventName)
	{
		for (int i = 0; i < _listeners.Count; i++)
		{
			if (_listeners[i].Matches(listener, eventName))
			{
				return i;
			}
		}
		return -1;
	}

	// The listener's method named like the event (private or inherited), taking the sender or nothing.
	private void _callHandler(Component listener, string eventName, Component sender)
	{
		BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (System.Type t = listener.GetType(); null != t; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(flags))
			{
				int pars = m.GetParameters().Length;
				if (m.Name != eventName || pars > 1)
				{
					continue;
				}

				try
				{
					m.Invoke(listener, (1 == pars) ? new object[] { sender } : new object[0]);
				}
				catch (TargetInvocationException e)
				{
					// as a Unity message : log it, the other listeners still get the event
					Debug.LogError(typeof(T).Name + " : " + listener.GetType().Name + "." + eventName + " failed : " + e.InnerException);
				}
				return;
			}
		}
	}
}
