/*
 * Runs the end-of-game screens (a failed race and the all-levels-completed finale) as state enter,
 * exec and exit handlers, and also manages the in-game popup stack and button wiring. Each Enter
 * handler builds the offgame clip, binds its text fields to localization keys and prepares the
 * buttons. Each Exec handler polls the reward animation's current frame to play the panel sound at
 * set points, and turns Space into the screen's button press only while that button is visible.
 * Each Exit handler takes the clips off the stage. Popups live in the popups linked list used as a
 * stack whose last entry is on screen, and non-tutorial popups pause the master time source while
 * they are stacked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using pumpkin.geom;
using pumpkin.display;
using pumpkin.events;
using pumpkin.display.factories;
using pumpkin.text;
using pumpkin.utils;

public partial class TR3_Interface : FiniteStateMachine
{

	/// <summary>
	/// Enter handler for the failed-race screen; lastLevel is the level chosen in wondering mode,
	/// otherwise the player's current level, and indexes levelsDifficulties below.
	/// </summary>
	private void OnNegRewardEnter(FSMObject self, float time)
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		
		// 0 arms the three-step sound sequence in OnNegRewardExec; -1 marks it finished.
		rewardAnimSndId = 0;
		int lastLevel = inWonderingMode ? selectedLevelInWonderingMode : playerData.GetCurrentLevel ();
		Debug.Log("ON NEGATIVE REWARD ENTER");
		offgameSoundsManager.SendMessage("PlayMusic");
		InitOffgame("negreward");
		InitOffgameHelp();
		InitHighscoreButton(mcOffgame);
		mcNegRewardAnim = mcPopupOffgame.getChildByName<MovieClip>("mcNegRewardAnim");
		tfLevelLabel = mcNegRewardAnim.getChildByName<MovieClip>("mcRewLevelName").getChildByName<TextField>("tfLevelLabel");

		tfTryAgainLabel = mcNegRewardAnim.getChildByName<MovieClip>("mcFinRewTitle").getChildByName<TextField>("tfLevelLabel");
	
		tfTotalScoreLabel = mcNegRewardAnim.getChildByName<MovieClip>("mcRewTotalScore").getChildByName<TextField>("tfTotalScoreLabel");
		tfTotalScore = mcNegRewardAnim.getChildByName<MovieClip>("mcRewTotalScore").getChildByName<TextField>("tfTotalScore");

		btTryAgain = mcPopupOffgame.getChildByName<MovieClip>("btTryAgain");
		SetupOffgameButton (btTryAgain, string.Empty);
		btNegRewardGarage = mcPopupOffgame.getChildByName<MovieClip>("btNegRewardGarage");
		SetupOffgameButton (btNegRewardGarage, string.Empty);

		localizationUtils.AddTranslationText(tfLevelLabel, "{flyer_eliminated}");
		localizationUtils.AddTranslationText(tfTotalScoreLabel, "{reward_total_score}");
		localizationUtils.AddTranslationText(tfTryAgainLabel, "{try_again}");

		// The race score is displayed and kept in submittedScore for the submission in
		// OnNegRewardExec before gameManager.Score is replaced by the stored total, so this order
		// must hold.
		tfTotalScore.text = gameManager.Score.ToString();
		submittedScore = gameManager.Score;
		gameManager.Score = playerData.GetTotalScore();
		
		// Show Last Level
		mcRewardLevel = mcNegRewardAnim.getChildByName<MovieClip>("mcRewLevelName").getChildByName<MovieClip>("mcLevel");
		// The glow child is not present in every level clip, hence the null check before hiding
		// it.
		if (mcRewardLevel.getChildByName<MovieClip>("mcLevelIconGlowAnim") != null) {
			mcRewardLevel.getChildByName<MovieClip>("mcLevelIconGlowAnim").visible = false;
		}
		mcRewardLevel.gotoAndStop(levelsDifficulties[lastLevel]);
		// Star i+1 shows "on" when achievement i is already done; this reads
		// currentLevelAchievs[0..2], so that list needs at least three entries.
		for (int i = 0; i < 3; ++i)
		{
			mcRewardLevel.getChildByName<MovieClip>("mcStar" + (i+1)).gotoAndStop(currentLevelAchievs[i].achAlreadyDone ? "on" : "off");
		}
		
		cheatTimer = -1;
		ResetFade ();
		// Makes OnNegRewardExec do its one-time work (hiding buttons, submitting the score) on its
		// first call.
		firstTimeUpdate = true;
	}
	
	private void OnNegRewardExec(FSMObject self, float time)
	{
		// Each step waits for a frame threshold, plays the sound once and advances: 0 waits past
		// frame 18, 1 past 38, 2 past 44, then -1 skips the block. With id 1 and frame 40 the
		// sound plays and id becomes 2, which then waits for frame 45.
		if(rewardAnimSndId >= 0)
		{
			if(rewardAnimSndId == 0)
			{
				if(mcNegRewardAnim.currentFrame > 18)
				{
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId++;
				}
			}else if(rewardAnimSndId == 1)
			{
				if(mcNegRewardAnim.currentFrame > 38)
				{
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId++;
				}
			}else if (rewardAnimSndId == 2)
			{
				if(mcNegRewardAnim.currentFrame > 44)
				{
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = -1;
				}
			}
		}
		
		// Space acts as Try Again, but only while btTryAgain is visible.
		if(Input.GetKeyDown(KeyCode.Space))
		{
			if(btTryAgain.visible)
			{
				State = ChooseRace;
			}
		}
		// In wondering mode the highscore goes under the level index plus one and a matching
		// label, e.g. selectedLevelInWonderingMode 2 gives id 3 and "Race 3"; otherwise id 0 and
		// "Standard Mode".
		if (firstTimeUpdate)
		{	
			firstTimeUpdate = false;
			btTryAgain.visible = false;
			btMenu.visible = false;

			if(inWonderingMode) {
				GameObject.FindGameObjectWithTag("GameManagers").GetComponent<NorronorAPIManager>().SaveHighscore(submittedScore, (uint)selectedLevelInWonderingMode + 1, "Race " + (selectedLevelInWonderingMode + 1));
			} else {
				GameObject.FindGameObjectWithTag("GameManagers").GetComponent<NorronorAPIManager>().SaveHighscore(submittedScore, 0, "Standard Mode");
			}
		}
	}
	
	/// <summary>
	/// Removes the offgame and help clips from the stage and clears the help reference.
	/// </summary>
	private void OnNegRewardExit(FSMObject self, float time)
	{
		mcOffgame.visible = false;
		stage.removeChild (mcOffgame);
		stage.removeChild (mcOffgameHelp);
		mcOffgameHelp = null;
		Debug.Log("ON REWARD EXIT");
	}
	
	/// <summary>
	/// Enter handler for the finale; player progress is reset and saved, and the highscore is then
	/// submitted from gameManager.Score as read after that reset.
	/// </summary>
	private void OnFinalRewardEnter(FSMObject self, float time)
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		Debug.Log("ON FINAL REWARD ENTER");
		
		offgameSoundsManager.SendMessage("StopMusic");
		offgameSoundsManager.SendMessage("PlayEndGame");
		InitOffgame("finalreward");
		InitOffgameHelp();
		InitHighscoreButton(mcOffgame);
		mcFinalRewAnim = mcPopupOffgame.getChildByName<MovieClip>("mcFinalRewAnim");
		
		tfLevelLabel = mcFinalRewAnim.getChildByName<MovieClip>("mcFinRewTitle").getChildByName<TextField>("tfLevelLabel");
		tfTotalScoreLabel = mcFinalRewAnim.getChildByName<MovieClip>("mcRewTotalScore").getChildByName<TextField>("tfTotalScoreLabel");
		tfTotalScore = mcFinalRewAnim.getChildByName<MovieClip>("mcRewTotalScore").getChildByName<TextField>("tfTotalScore");

		localizationUtils.AddTranslationText(tfLevelLabel, "{all_levels_completed}");
		localizationUtils.AddTranslationText(tfTotalScoreLabel, "{reward_total_score}");
		tfTotalScore.text = gameManager.Score.ToString();
		
		btPlayAgain = mcPopupOffgame.getChildByName<MovieClip>("btPlayAgain");
		SetupOffgameButton (btPlayAgain, string.Empty);
		// Arms the two-step sound sequence in OnFinalRewardExec.
		rewardAnimSndId = 0;
		playerData.Reset();
		playerData.Save();

		int score = gameManager.Score;
		btPlayAgain.visible = false;
		btMenu.visible = false;

		GameObject.FindGameObjectWithTag("GameManagers").GetComponent<NorronorAPIManager>().SaveHighscore(score, 0, "Standard Mode");
		ResetFade ();
	}
	
	private void OnFinalRewardExec(FSMObject self, float time)
	{
		// Same pattern as OnNegRewardExec with two steps: past frame 20, then past frame 30, then
		// -1.
		if(rewardAnimSndId >= 0)
		{
			if(rewardAnimSndId == 0)
			{
				if(mcFinalRewAnim.currentFrame > 20)
				{
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId++;
				}
			}else if(rewardAnimSndId == 1)
			{
				if(mcFinalRewAnim.currentFrame > 30)
				{
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = -1;
				}
			}
		}
		// Space returns to the start page only while btPlayAgain is visible; OnFinalRewardEnter
		// hides it.
		if(Input.GetKeyDown(KeyCode.Space))
		{
			if(btPlayAgain.visible)
			{
				State = StartPage;
			}
		}
	}
	
	/// <summary>
	/// Besides removing the clips, clears lastReward.
	/// </summary>
	private void OnFinalRewardExit(FSMObject self, float time)
	{
		mcOffgame.visible = false;
		stage.removeChild(mcOffgame);
		Debug.Log("ON FINAL REWARD EXIT");
		stage.removeChild (mcOffgameHelp);
		mcOffgameHelp = null;
		lastReward = false;
	}
	
	
	//NavBar
	public void InitNavBarButtons(MovieClip mc)
	{
		btSoundOff = mc.getChildByName<MovieClip>("btSoundOff");
		btSoundOn = mc.getChildByName<MovieClip>("btSoundOn");
		
		btHelp = mc.getChildByName<MovieClip>("btHelp");

		SetupButton(btHelp);
		btHelpEnabled = true;

		SetupButton(btSoundOff);
		SetupButton(btSoundOn);
		
		btSoundOn.visible = SoundsManager.Instance.SoundsActive; 
		btSoundOff.visible = !SoundsManager.Instance.SoundsActive;
	}

	/// <summary>
	/// The quick-race highscore button starts hidden and gets listeners only when visible is true,
	/// so a hidden call attaches no handlers here.
	/// </summary>
	public void InitHighscoreButton(MovieClip mc, bool visible = false) {
		btHighScoresQuickRace = mc.getChildByName<MovieClip>("btHighscoreQr");
		btHighScoresQuickRace.visible = false;
		if(visible) {
			btHighScoresQuickRace.visible = true;
			SetupButton(btHighScoresQuickRace);
		}
	}
	
	/// <summary>
	/// Hides the three buttons stored by InitNavBarButtons, so that method must have run first.
	/// </summary>
	public void HideNavBarButtons(MovieClip mc)
	{
		btHelp.visible = btSoundOn.visible = btSoundOff.visible = false;
	}
	
	
	//IngamePopup
	public void InitIngamePopup()
	{
		mcPopupIngame = mcIngame.getChildByName<MovieClip>("mcPopupIngame");
		mcPopupIngame.gotoAndStop(1);

		btYes = mcPopupIngame.getChildByName<MovieClip>("btYes");
		btNo = mcPopupIngame.getChildByName<MovieClip>("btNo");
		
		SetupButton(btYes);
		SetupButton(btNo);
		
		mcPopupIngame.visible = false;		
	}
	
	//Popup
	protected void ShowPopup(string name, bool firstTime)
	{
		bool firstOnStack = (0 == popups.Count);
		
		if(firstTime)
		{
			popups.AddLast(name);

			if(!IsAPopupTutorial(name))
			{
				TimeManager.Instance.MasterSource.Pause();
			}


		}

		// "tutorial" plays the tutorial clip from frame 1 until its "stop" label; other names
		// containing "tutorial" hide both clips; every other name shows the in-game popup.
		if(IsAPopupTutorial(name))
		{
			if("tutorial" == name)
			{
				mcPopupIngame.gotoAndStop("help");
				mcPopupIngame.visible = false;
				mcPopupTutorial.visible = true;
				mcPopupTutorial.gotoAndPlay(1);
				mcPopupTutorial.addFrameScript("stop", delegate(CEvent n) {
					mcPopupTutorial.gotoAndStop("stop");
				});
			} else {
				mcPopupIngame.gotoAndStop("help");
				mcPopupIngame.visible = false;
				mcPopupTutorial.visible = false;
			}
		} else {
			mcPopupIngame.visible = true;
			mcPopupTutorial.visible = false;
		}

		// Only the first popup on an empty stack plays the opening animation, which halts at the
		// "stop" label; stacked popups jump straight to "stop".
		if(firstOnStack)
		{
			mcPopupIngame.gotoAndPlay(1);
			mcPopupIngame.addFrameScript("stop", delegate(CEvent n) {
				mcPopupIngame.gotoAndStop("stop");
			});
		}
		else 
		{
			mcPopupIngame.gotoAndStop("stop");
		}

		Debug.Log("ShowPopup "+name);
		// Each case then moves the popup to its own labelled frame and binds that frame's
		// children; names without a case stay on "stop".
		switch(name)
		{
			case "paused":
				mcPopupIngame.gotoAndStop ("paused");
				btPlayPopup = mcPopupIngame.getChildByName<MovieClip>("btPlayPopup");
				SetupButton(btPlayPopup);
				btRestart = mcPopupIngame.getChildByName<MovieClip>("btRestart");
				SetupButton(btRestart);
				btPlayPopup.visible = true;

				// The pause panel mirrors the in-game achievement display: icon frames, stars and
				// texts are copied from index 0..2 of mcPopupAchievIcons, mcPopupStars and
				// tfPopupAchiev, and the negative markers are hidden.
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon1").gotoAndStop(mcPopupAchievIcons[0].currentFrame);
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon2").gotoAndStop(mcPopupAchievIcons[1].currentFrame);
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon3").gotoAndStop(mcPopupAchievIcons[2].currentFrame);

				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon1").getChildByName<MovieClip>("mcAchievmentNeg").visible = false;
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon2").getChildByName<MovieClip>("mcAchievmentNeg").visible = false;
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon3").getChildByName<MovieClip>("mcAchievmentNeg").visible = false;
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon3").getChildByName<MovieClip>("mcAchievmentNeg").visible = false;

				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcStar1").gotoAndStop(mcPopupStars[0].currentFrame);
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcStar2").gotoAndStop(mcPopupStars[1].currentFrame);
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcStar3").gotoAndStop(mcPopupStars[2].currentFrame);

				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcTfAchiev1").getChildByName<TextField>("tfAchiev1").text = tfPopupAchiev[0].text;
				
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcTfAchiev2").getChildByName<TextField>("tfAchiev2").text = tfPopupAchiev[1].text;
					
				mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcTfAchiev3").getChildByName<TextField>("tfAchiev3").text = tfPopupAchiev[2].text;
					
				// A help field may be absent in an icon, so text is copied only where it exists.
				TextField help1 = mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon1").getChildByName<TextField>("tfHelp1");
				if (help1 != null)
					help1.text = mcPopupAchievIcons[0].getChildByName<TextField>("tfHelp1").text;
				TextField help2 = mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon2").getChildByName<TextField>("tfHelp1");
				if (help2 != null)
					help2.text = mcPopupAchievIcons[1].getChildByName<TextField>("tfHelp1").text;
				TextField help3 = mcPopupIngame.getChildByName<MovieClip>("mcAchievIcoSvolazz").getChildByName<MovieClip>("mcAchievIcon3").getChildByName<TextField>("tfHelp1");
				if (help3 != null)
					help3.text = mcPopupAchievIcons[2].getChildByName<TextField>("tfHelp1").text;

				localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfPopup"), "{ingame_paused}");
				break;
		
			case "quit":
				mcPopupIngame.gotoAndStop ("quit");

				// With a restart pending, the quit panel asks for confirmation instead of showing
				// the quit text.
				if(restartRequest)
				{
					localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfPopup"), "{are_you_sure}");
				}else
				{
					localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfPopup"), "{ingame_quit}");
				}

				break;
			
			case "help":
			case "first_tutorial":
				mcPopupIngame.gotoAndStop ("help");
				btPlayPopup = mcPopupIngame.getChildByName<MovieClip>("btPlayPopup");
				SetupButton(btPlayPopup);
				localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp1"), "{help1}");
				localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp2"), "{help2}");
				break;
			
			case "tutorial":
				// Tutorial texts live in a nested clip of mcPopupTutorial, not in mcPopupIngame.
				localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<MovieClip>("mcPopupTutorialIngame").getChildByName<TextField>("tfHelp1"), "{help1}");
				localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<MovieClip>("mcPopupTutorialIngame").getChildByName<TextField>("tfHelp2"), "{help2}");
				localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<MovieClip>("mcPopupTutorialIngame").getChildByName<TextField>("tfHelp3"), "{help3}");
				
				break;
		}
	}
	
	/// <summary>
	/// A name already stacked is moved to the end and reshown without a second push or pause, so
	/// names never repeat. With [paused, quit], showing "paused" gives [quit, paused].
	/// </summary>
	public void ShowPopup(string name)
	{
		LinkedListNode<string> node = popups.Find(name);

		if(null != node)
		{
			popups.Remove(node);
			popups.AddLast(node);
			ShowPopup(name, false);
		}
		else
		{
			ShowPopup(name, true);
		}
	}
	
	/// <summary>
	/// Pops the top popup and returns its name, or null on an empty stack.
	/// </summary>
	public string RemovePopup()
	{
		if(0 == popups.Count)
			return null;
		
		string name = popups.Last.Value;
		popups.RemoveLast();
		mcPopupIngame.visible = false;

		switch(name)
		{
		case "paused":
			btPlayPopup.visible = false;
			break;
		case "tutorial":
			mcPopupTutorial.visible = false;
			break;
		case "popup_tutorial":
			mcPopupTutorial.visible = false;
			break;
		}

		// Resumes time only for non-tutorial names, matching the pause done on their first
		// ShowPopup.
		if(!IsAPopupTutorial(name))
		{
			TimeManager.Instance.MasterSource.Resume();
		}
		
		// A tutorial plays its closing from "stop"; at the "end" label it rewinds to frame 1,
		// re-enables help, shows the achievements popup and records achievPopupTimer from the
		// master time.
		if(IsAPopupTutorial(name))
		{
			mcPopupTutorial.gotoAndPlay("stop");
			mcPopupTutorial.addFrameScript("end", delegate(CEvent n) {
					mcPopupTutorial.gotoAndStop(1);
					EnableBtnHelp(true);
					ShowAchievementsPopup();
					achievPopupTimer = TimeManager.Instance.MasterSource.TotalTime;
				});
			EnableBtnHelp(true);
		}
		
		// The new top is reshown with firstTime false, so it is not pushed or paused again.
		if(popups.Count > 0)
			ShowPopup(popups.Last.Value, false);
		
		return name;
	}
	
	protected bool IsAPopupTutorial(string name)
	{
		// True for any name containing "tutorial", e.g. "first_tutorial" and "popup_tutorial" as
		// well as "tutorial".
		return (0 <= name.IndexOf("tutorial"));
	}
	
	/// <summary>
	/// True for any name containing "quit".
	/// </summary>
	protected bool IsAQuitPopup(string name)
	{
		return (0 <= name.IndexOf("quit"));
	}

	/// <summary>
	/// Clears only the down, enter and leave listeners; MOUSE_UP and CLICK handlers stay attached.
	/// </summary>
	public void RemoveAllEventFromButton(MovieClip m)
	{
		m.removeAllEventListeners (MouseEvent.MOUSE_DOWN);
		m.removeAllEventListeners (MouseEvent.MOUSE_ENTER);
		m.removeAllEventListeners (MouseEvent.MOUSE_LEAVE);
	}
	
	//buttons
	public void SetupButton(MovieClip mc)
	{
		mc.gotoAndStop("up");
		mc.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnsClick);
		mc.addEventListener(MouseEvent.MOUSE_ENTER, OnBtnsEnter);
		mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnsLeave);
	}
	
	/// <summary>
	/// Listeners are added only when none exists for that event, so calling this again on the same
	/// clip does not stack handlers. A clip that already has a MOUSE_DOWN handler keeps it, and
	/// clickCallback is ignored. MOUSE_UP reuses the enter handler to restore the hover look after
	/// a press.
	/// </summary>
	public void SetupButton(MovieClip mc, EventDispatcher.EventCallback clickCallback)
	{
		mc.gotoAndStop("up");
		
		if(!mc.hasEventListener(MouseEvent.MOUSE_LEAVE)){
			mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnsLeave);
		}

		if(!mc.hasEventListener(MouseEvent.MOUSE_DOWN)){
			mc.addEventListener(MouseEvent.MOUSE_DOWN, clickCallback);
		}

		if(!mc.hasEventListener(MouseEvent.MOUSE_ENTER)){
			mc.addEventListener(MouseEvent.MOUSE_ENTER, OnBtnsEnter);
		}
		
		if(!mc.hasEventListener(MouseEvent.MOUSE_UP)){
			mc.addEventListener(MouseEvent.MOUSE_UP, OnBtnsEnter);
		}
		
		// Mouse events target the button clip itself rather than its children.
		mc.mouseEnabled = true;
		mc.mouseChildrenEnabled = false;
	}
	
	/// <summary>
	/// Leaves the button on its "up" frame with every listener removed, so it looks normal but does
	/// nothing until SetupButton wires it again.
	/// </summary>
	public void DisableButton(MovieClip mc)
	{
		mc.mouseEnabled = false;
		mc.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
		
		mc.removeAllEventListeners(MouseEvent.CLICK);
		mc.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
		mc.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
		mc.removeAllEventListeners(MouseEvent.MOUSE_UP);
		
		mc.gotoAndStop("up");
	}
	
	/// <summary>
	/// Like DisableButton but shows the "gh" frame and leaves CLICK listeners in place.
	/// </summary>
	public void GhostButton(MovieClip mc)
	{
		mc.mouseEnabled = false;
		mc.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
		mc.removeAllEventListeners(MouseEvent.MOUSE_UP);
		mc.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
		mc.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
		
		mc.gotoAndStop("gh");
	}
}
