// Stand-in for the uniSWF Flash renderer (pumpkin.display): the stage, plus what the host needs
// in place of a mouse and a screen (Click, Describe).
using System;
using System.Collections.Generic;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.text;

namespace pumpkin.display
{
	public class Stage : DisplayObjectContainer
	{
		// Mouse click on the topmost visible clip of that name ("a/b" names the parent too):
		// mouseDown, mouseUp, click to it, or to the container above it that keeps the mouse from
		// its children. False if no such clip takes the mouse. A listener's exception is logged.
		public bool Click(string name)
		{
			DisplayObject target = Find(this, name.Split('/'));
			if (target == null) return false;
			for (DisplayObjectContainer above = target.parent; above != this; above = above.parent) {
				if (!above.mouseChildrenEnabled) target = above;
			}
			foreach (string type in new string[] { MouseEvent.MOUSE_DOWN, MouseEvent.MOUSE_UP, MouseEvent.CLICK }) {
				try {
					target.dispatchEvent(new MouseEvent(type));
				}
				catch (Exception e) {
					UnityEngine.Debug.LogException(e);
				}
			}
			return true;
		}

		// One line per shown object (visible, not fully transparent, on the stage), two spaces of
		// indentation a level: its name (or [ClassName] for a clip without one), then the label or
		// frame number (#n) and "(playing)" for a clip, the text in quotes for a text field (empty
		// ones are left out).
		public List<string> Describe()
		{
			List<string> lines = new List<string>();
			Describe(this, "", lines);
			return lines;
		}

		static void Describe(DisplayObjectContainer container, string indent, List<string> lines)
		{
			foreach (DisplayObject child in container.children) {
				if (!child.visible || child.alpha <= 0f) continue;
				TextField field = child as TextField;
				if (field == null || field.text.Length > 0) lines.Add(indent + child.Describe());
				DisplayObjectContainer inner = child as DisplayObjectContainer;
				if (inner != null) Describe(inner, indent + "  ", lines);
			}
		}

		// Plays the playing clips on the stage on by dt seconds (hidden ones too, as Flash does).
		internal void Advance(float dt)
		{
			Advance(this, dt);
		}

		static void Advance(DisplayObjectContainer container, float dt)
		{
			foreach (DisplayObject child in container.children.ToArray()) {
				MovieClipPlayer clip = child as MovieClipPlayer;
				if (clip != null && child.parent == container) clip.Advance(dt);
				DisplayObjectContainer inner = child as DisplayObjectContainer;
				if (inner != null && child.parent == container) Advance(inner, dt);
			}
		}

		// Children drawn last are on top, and a clip's children above the clip itself.
		static DisplayObject Find(DisplayObjectContainer container, string[] path)
		{
			for (int i = container.children.Count - 1; i >= 0; i--) {
				DisplayObject child = container.children[i];
				if (!child.visible) continue;
				DisplayObjectContainer inner = child as DisplayObjectContainer;
				DisplayObject found = inner != null ? Find(inner, path) : null;
				if (found != null) return found;
				if (child.mouseEnabled && Named(child, path)) return child;
			}
			return null;
		}

		static bool Named(DisplayObject obj, string[] path)
		{
			for (int i = path.Length - 1; i >= 0; i--, obj = obj.parent) {
				if (obj == null || obj.name != path[i]) return false;
			}
			return true;
		}
	}
}
