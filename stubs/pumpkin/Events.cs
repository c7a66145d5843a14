// Stand-in for the uniSWF Flash renderer (pumpkin.events): listeners, events and the mouse event names.
using System.Collections.Generic;

namespace pumpkin.events
{
	public class CEvent
	{
		public const string ENTER_FRAME = "enterFrame";

		public string type { get; private set; }
		public object target { get; internal set; }
		public object currentTarget { get; internal set; }

		public CEvent(string type)
		{
			this.type = type;
		}
	}

	public class MouseEvent : CEvent
	{
		public const string CLICK = "click";
		public const string MOUSE_DOWN = "mouseDown";
		public const string MOUSE_UP = "mouseUp";
		public const string MOUSE_ENTER = "mouseEnter";
		public const string MOUSE_LEAVE = "mouseLeave";

		public MouseEvent(string type) : base(type)
		{
		}
	}

	public class EventDispatcher
	{
		public delegate void EventCallback(CEvent e);

		Dictionary<string, List<EventCallback>> listeners;

		public void addEventListener(string type, EventCallback listener)
		{
			if (listeners == null) listeners = new Dictionary<string, List<EventCallback>>();
			List<EventCallback> list;
			if (!listeners.TryGetValue(type, out list)) listeners[type] = list = new List<EventCallback>();
			if (!list.Contains(listener)) list.Add(listener);
		}

		public void removeEventListener(string type, EventCallback listener)
		{
			List<EventCallback> list;
			if (listeners != null && listeners.TryGetValue(type, out list)) list.Remove(listener);
		}

		public void removeAllEventListeners(string type)
		{
			if (listeners != null) listeners.Remove(type);
		}

		public bool hasEventListener(string type)
		{
			List<EventCallback> list;
			return listeners != null && listeners.TryGetValue(type, out list) && list.Count > 0;
		}

		// Calls the listeners of e.type in the order they were added; a listener added or removed
		// meanwhile takes effect from the next event.
		public bool dispatchEvent(CEvent e)
		{
			if (e.target == null) e.target = this;
			e.currentTarget = this;
			List<EventCallback> list;
			if (listeners == null || !listeners.TryGetValue(e.type, out list) || list.Count == 0) return false;
			foreach (EventCallback listener in list.ToArray()) listener(e);
			return true;
		}
	}
}
