// Stand-in for the uniSWF Flash renderer (pumpkin.swf): the timeline of a clip, without SWF art.
// Labels get frame numbers in the order the code first names them: the first at frame 16, then
// 31, 46 ... (LabelSpacing apart), frame 1 being the unlabelled start. A playing clip moves on
// FrameRate frames a second of game time, so it reaches the next label 0.5 s later and calls the
// frame script added for that label. It never loops: with no art there is no last frame.
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;

namespace pumpkin.swf
{
	public class MovieClipPlayer : DisplayObjectContainer
	{
		public delegate void FrameCallback(CEvent e);

		public const float FrameRate = 30f;
		public const int LabelSpacing = 15;

		readonly List<string> labels = new List<string>();
		Dictionary<string, FrameCallback> scripts;
		int frame = 1;
		bool playing;
		float clock;

		public int currentFrame
		{
			get { return frame; }
		}

		// The label of the current frame or of the last labelled frame before it (null before the
		// first label), as Flash reports it.
		public string currentLabel
		{
			get {
				int index = System.Math.Min((frame - 1) / LabelSpacing - 1, labels.Count - 1);
				return index < 0 ? null : labels[index];
			}
		}

		int LabelFrame(string label)
		{
			int index = labels.IndexOf(label);
			if (index < 0) {
				labels.Add(label);
				index = labels.Count - 1;
			}
			return 1 + LabelSpacing * (index + 1);
		}

		void GoTo(int toFrame, bool play)
		{
			frame = System.Math.Max(1, toFrame);
			playing = play;
			clock = 0f;
		}

		public void gotoAndStop(int frame) { GoTo(frame, false); }
		public void gotoAndStop(string label) { GoTo(LabelFrame(label), false); }
		public void gotoAndPlay(int frame) { GoTo(frame, true); }
		public void gotoAndPlay(string label) { GoTo(LabelFrame(label), true); }
		public void play() { playing = true; }
		public void stop() { playing = false; }

		// One script per label: a later one replaces it (null removes it).
		public void addFrameScript(string label, FrameCallback callback)
		{
			LabelFrame(label);
			if (scripts == null) scripts = new Dictionary<string, FrameCallback>();
			scripts[label] = callback;
		}

		// Plays on by dt seconds, calling the script of each labelled frame that playback enters.
		internal void Advance(float dt)
		{
			if (!playing) return;
			clock += dt;
			while (playing && clock >= 1f / FrameRate) {
				clock -= 1f / FrameRate;
				frame++;
				FrameCallback callback;
				if ((frame - 1) % LabelSpacing == 0 && scripts != null && (frame - 1) / LabelSpacing <= labels.Count
					&& scripts.TryGetValue(labels[(frame - 1) / LabelSpacing - 1], out callback) && callback != null) {
					CEvent e = new CEvent(CEvent.ENTER_FRAME);
					e.target = this;
					e.currentTarget = this;
					callback(e);
				}
			}
		}

		internal override string Describe()
		{
			string line = Title();
			string label = currentLabel;
			if (label != null) line += " " + label;
			else if (frame > 1) line += " #" + frame;
			return playing ? line + " (playing)" : line;
		}
	}
}
