// Stand-in for the portal API (Norronor): high-score boards. The game does not run inside the portal's page
// here, so IsOnNorronor() is false. The component sits on the GameManagers object: SaveHighscore keeps the
// score on its board, the ShowHighscores message shows a board (written to the log and kept in LastShownBoard),
// and, as the portal does when its dialog closes, the interface gets control back on the next frame:
// ShowContinueButtons after a score was submitted, UnlockInput after a board was shown.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Norronor { }

public class NorronorAPIManager : MonoBehaviour
{
	public class HighscoreData
	{
		public int boardId;
		public string boardName;

		public HighscoreData(int boardId, string boardName)
		{
			this.boardId = boardId;
			this.boardName = boardName;
		}
	}

	public class Entry
	{
		public string player;
		public int score;
	}

	public const int BoardSize = 10;
	public string playerName = "Player";

	Dictionary<uint, List<Entry>> boards = new Dictionary<uint, List<Entry>>();
	List<string> pendingCallbacks = new List<string>();

	public string LastShownBoard { get; private set; }

	public static bool IsOnNorronor()
	{
		return false;
	}

	public List<Entry> GetBoard(uint boardId)
	{
		List<Entry> b;
		if (!boards.TryGetValue(boardId, out b)) boards[boardId] = b = new List<Entry>();
		return b;
	}

	public void SaveHighscore(int score, uint boardId, string boardName)
	{
		List<Entry> b = GetBoard(boardId);
		b.Add(new Entry { player = playerName, score = score });
		b.Sort((x, y) => y.score.CompareTo(x.score));
		if (b.Count > BoardSize) b.RemoveRange(BoardSize, b.Count - BoardSize);
		Debug.Log("Norronor: score " + score + " saved on board " + boardId + " (" + boardName + ")");
		pendingCallbacks.Add("ShowContinueButtons");
	}

	void ShowHighscores(HighscoreData data)
	{
		uint id = (uint)data.boardId;
		StringBuilder sb = new StringBuilder("High scores - " + data.boardName + ":");
		List<Entry> b = GetBoard(id);
		for (int i = 0; i < b.Count; i++)
			sb.Append("\n" + (i + 1) + ". " + b[i].player + " " + b[i].score);
		if (b.Count == 0) sb.Append("\n(no scores yet)");
		LastShownBoard = sb.ToString();
		Debug.Log(LastShownBoard);
		pendingCallbacks.Add("UnlockInput");
	}

	void Update()
	{
		if (pendingCallbacks.Count == 0) return;
		GameObject ui = GameObject.FindGameObjectWithTag("Interface");
		string[] calls = pendingCallbacks.ToArray();
		pendingCallbacks.Clear();
		if (ui != null)
			foreach (string c in calls)
				ui.SendMessage(c, SendMessageOptions.DontRequireReceiver);
	}
}
