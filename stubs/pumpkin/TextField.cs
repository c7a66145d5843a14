// Stand-in for the uniSWF Flash renderer (pumpkin.text): text fields keep the text the code writes.
// With no SWF font, a field uses a plain font of TextFormat.size: glyphs 0.6 of the size wide,
// lines 1.2 of the size high, 2 pixels of margin above and below, no wrapping.
using pumpkin.display;

namespace pumpkin.text
{
	public class TextFormat
	{
		public float size = 12f;
		public float letterSpacing;
	}

	public class GlyphInfo
	{
		public float charWidth;
	}

	public class TextField : DisplayObject
	{
		string content = "";
		readonly TextFormat format = new TextFormat();

		public string text
		{
			get { return content; }
			set { content = value ?? ""; }
		}

		public TextFormat textFormat
		{
			get { return format; }
		}

		public GlyphInfo getGlyph(char c)
		{
			GlyphInfo glyph = new GlyphInfo();
			glyph.charWidth = format.size * 0.6f;
			return glyph;
		}

		public override float height
		{
			get { return content.Split('\n').Length * format.size * 1.2f + 4f; }
		}

		internal override string Describe()
		{
			return Title() + " \"" + content.Replace("\n", "\\n") + "\"";
		}
	}
}
