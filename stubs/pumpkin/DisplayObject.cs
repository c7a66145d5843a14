// Stand-in for the uniSWF Flash renderer (pumpkin.display): display objects and containers.
// There is no SWF art: a clip made from the art (a linkage name) holds the children the code asks
// for, each made empty the first time its name is asked.
using System.Collections.Generic;
using pumpkin.events;

namespace pumpkin.display
{
	public class DisplayObject : EventDispatcher
	{
		public string name { get; set; }
		public DisplayObjectContainer parent { get; internal set; }
		public float x { get; set; }
		public float y { get; set; }
		public float scaleX { get; set; }
		public float scaleY { get; set; }
		public float alpha { get; set; }
		public bool visible { get; set; }
		public bool mouseEnabled { get; set; }
		float storedHeight;

		public DisplayObject()
		{
			scaleX = scaleY = alpha = 1f;
			visible = mouseEnabled = true;
		}

		public virtual float height
		{
			get { return storedHeight; }
			set { storedHeight = value; }
		}

		// What Stage.Describe calls this object: its name, else its kind in brackets.
		internal virtual string Title()
		{
			return name ?? "[" + GetType().Name + "]";
		}

		// The line that Stage.Describe prints for this object (without indentation).
		internal virtual string Describe()
		{
			return Title();
		}
	}

	public class DisplayObjectContainer : DisplayObject
	{
		internal readonly List<DisplayObject> children = new List<DisplayObject>();
		// True for clips that come from the SWF art: a child asked for by name is made on first ask.
		internal bool fromArt;
		HashSet<string> artNames;

		public bool mouseChildrenEnabled { get; set; }

		public DisplayObjectContainer()
		{
			mouseChildrenEnabled = true;
		}

		public DisplayObject addChild(DisplayObject child)
		{
			return addChildAt(child, children.Count);
		}

		public DisplayObject addChildAt(DisplayObject child, int index)
		{
			if (child.parent != null) child.parent.removeChild(child);
			children.Insert(System.Math.Max(0, System.Math.Min(index, children.Count)), child);
			child.parent = this;
			return child;
		}

		// A child that isn't here (or null) is left alone.
		public DisplayObject removeChild(DisplayObject child)
		{
			if (child != null && child.parent == this) {
				children.Remove(child);
				child.parent = null;
			}
			return child;
		}

		// The direct child of that name. A clip of the art gets the named child the first time it is
		// asked (made empty, as the art would have held it); a removed one stays gone. The stage and
		// clips made with new MovieClip() hold only what the code added.
		public T getChildByName<T>(string name) where T : DisplayObject, new()
		{
			foreach (DisplayObject child in children) {
				if (child.name == name) return child as T;
			}
			if (!fromArt) return null;
			if (artNames == null) artNames = new HashSet<string>();
			if (!artNames.Add(name)) return null;
			T made = new T();
			made.name = name;
			DisplayObjectContainer container = made as DisplayObjectContainer;
			if (container != null) container.fromArt = true;
			addChild(made);
			return made;
		}
	}

	public class MovieClip : pumpkin.swf.MovieClipPlayer
	{
		string className;

		public MovieClip()
		{
		}

		// "Flash/file.swf:ClassName": an empty clip of that class of the art.
		public MovieClip(string linkage)
		{
			className = linkage.Substring(linkage.LastIndexOf(':') + 1);
			fromArt = true;
		}

		internal override string Title()
		{
			return (name == null && className != null) ? "[" + className + "]" : base.Title();
		}
	}
}
