/*
 * Creates, places and removes short animated "flyer" clips over the race HUD, and keeps HUD
 * readouts such as the speed digits, position suffix, achievement icons and help/quit buttons
 * matched to game state. Most flyers are built from an SWF symbol, inserted into mcIngame at child
 * index 8, played from frame 1 and added to flyiersList. A frame script on their "end" label then
 * calls a stop handler, which hides the clip, removes it from the list and detaches it, and in
 * some cases adds score first. PauseFlyiers and UnpauseFlyiers walk flyiersList, so a flyer they
 * must control has to stay in it until it is removed.
 */
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.text;
using UnityEngine;

public partial class TR3_Interface : FiniteStateMachine
{
	/// <summary>
	/// Several types share one symbol and differ only in the text key from flyierOptions, so the
	/// switch only chooses the SWF class. Position and text come from the options.
	/// </summary>
	public void CreateFlyier(TR3_Interface.FlyiersOptions flyierOptions)
	{
		// If a type has no case below, this empty clip is kept and goes through the same
		// placement, text lookup, insertion and tracking as the others.
		MovieClip movieClip = new MovieClip();
		switch (flyierOptions.type)
		{
		case TR3_Interface.FlyiersOptions.FlyierType.GoodEnd:
		case TR3_Interface.FlyiersOptions.FlyierType.Achievement:
		case TR3_Interface.FlyiersOptions.FlyierType.BadEnd:
		case TR3_Interface.FlyiersOptions.FlyierType.HurryUp:
			movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazTopBigAnimClass");
			break;
		case TR3_Interface.FlyiersOptions.FlyierType.OpponentElimination:
			movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazzOpponentEliminatedClass");
			break;
		case TR3_Interface.FlyiersOptions.FlyierType.StAtCheckPoint:
			movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazzCheckpointClass");
			break;
		case TR3_Interface.FlyiersOptions.FlyierType.ReadyGo:
			movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazReadyGoClass");
			break;
		case TR3_Interface.FlyiersOptions.FlyierType.Bonus:
		case TR3_Interface.FlyiersOptions.FlyierType.Malus:
		case TR3_Interface.FlyiersOptions.FlyierType.MoreTime:
		case TR3_Interface.FlyiersOptions.FlyierType.SpeedBad:
		case TR3_Interface.FlyiersOptions.FlyierType.Text:
			movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazTopMedAnimClass");
			break;
		case TR3_Interface.FlyiersOptions.FlyierType.Points:
			movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazScoreLeftClass");
			break;
		case TR3_Interface.FlyiersOptions.FlyierType.Reckless:
			movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazzBonusClass");
			break;
		case TR3_Interface.FlyiersOptions.FlyierType.SpeedTrapTutorial:
			movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSpeedTrapTutorialClass");
			break;
		case TR3_Interface.FlyiersOptions.FlyierType.Turbo:
			movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazTurboAnimClass");
			break;
		}
		movieClip.x = (float)flyierOptions.x;
		movieClip.y = (float)flyierOptions.y;
		// Symbols differ in which children they contain, so each text layer is looked up and
		// filled only if it exists. mcText and mcTextFX get the same translation key.
		MovieClip mcText = movieClip.getChildByName<MovieClip>("mcText");
		if (mcText != null)
		{
			this.localizationUtils.AddTranslationText(mcText.getChildByName<TextField>("tfLabel"), flyierOptions.flyierText);
		}
		if (movieClip.getChildByName<MovieClip>("mcTextFX") != null)
		{
			this.localizationUtils.AddTranslationText(movieClip.getChildByName<MovieClip>("mcTextFX").getChildByName<TextField>("tfLabel"), flyierOptions.flyierText);
		}
		// The checkpoint flyer displays a fixed "+200". StopFirstAtCkpFlyier adds exactly 200, so
		// the shown text and the amount paid must be changed together.
		if (flyierOptions.type == TR3_Interface.FlyiersOptions.FlyierType.StAtCheckPoint)
		{
			MovieClip mcScore = movieClip.getChildByName<MovieClip>("mcScore");
			if (mcScore != null)
			{
				mcScore.getChildByName<TextField>("tfLabel").text = "+200";
			}
		}
		// Index 8 in mcIngame's child list sets the stacking order. The flyer draws above the
		// children at lower indices and below those pushed above it.
		this.mcIngame.addChildAt(movieClip, 8);
		movieClip.gotoAndPlay(1);
		this.flyiersList.Add(movieClip);
		// The handler is chosen by type, so only the checkpoint flyer pays score when it reaches
		// "end". Every other type only cleans up.
		if (flyierOptions.type == TR3_Interface.FlyiersOptions.FlyierType.StAtCheckPoint)
		{
			movieClip.addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopFirstAtCkpFlyier));
		}
		else
		{
			movieClip.addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopFlyier));
		}
	}

	/// <summary>
	/// Runs when a flyer reaches its "end" label; evt.currentTarget is that clip. Stopping on "end"
	/// keeps it from playing on. Removing it from flyiersList means later pause and unpause calls
	/// no longer touch it. It is detached from whichever parent holds it.
	/// </summary>
	public void StopFlyier(CEvent evt)
	{
		MovieClip movieClip = evt.currentTarget as MovieClip;
		movieClip.gotoAndStop("end");
		movieClip.visible = false;
		this.flyiersList.Remove(movieClip);
		movieClip.parent.removeChild(movieClip);
	}

	/// <summary>
	/// The speed-trap-missed flyer ignores FlyiersOptions and always appears at (341, 215) with two
	/// fixed translation keys. Its mcText and mcText2 children are used without null checks, so the
	/// symbol must contain both.
	/// </summary>
	public void CreateVeloxBadFlyier()
	{
		MovieClip movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazzSpeedTrapMissedClass");
		this.localizationUtils.AddTranslationText(movieClip.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfLabel"), "{flyer_speed_trap_missed}");
		this.localizationUtils.AddTranslationText(movieClip.getChildByName<MovieClip>("mcText2").getChildByName<TextField>("tfLabel"), "{flyer_reach_at_least}");
		movieClip.x = 341f;
		movieClip.y = 215f;
		this.mcIngame.addChildAt(movieClip, 8);
		movieClip.gotoAndPlay(1);
		this.flyiersList.Add(movieClip);
		movieClip.addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopFlyier));
	}

	/// <summary>
	/// The score for a good speed trap is the current integer speed. For example, _kmhInt 187 sets
	/// scoreToAdd to 187 and the label to "+187". The three speed digits are copied from the HUD
	/// fields tfSpeed[0..2], so the flyer keeps the speed shown at creation time even if the HUD
	/// changes afterwards.
	/// </summary>
	private void CreateGoodSpeedFlyier(TR3_Interface.FlyiersOptions flyierOptions)
	{
		this.scoreToAdd = this._kmhInt;
		MovieClip movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazSpeedTrapAnimClass");
		movieClip.getChildByName<MovieClip>("mcSvolazSpeed").getChildByName<TextField>("tfSpeed3").text = this.tfSpeed[2].text;
		movieClip.getChildByName<MovieClip>("mcSvolazSpeed").getChildByName<TextField>("tfSpeed2").text = this.tfSpeed[1].text;
		movieClip.getChildByName<MovieClip>("mcSvolazSpeed").getChildByName<TextField>("tfSpeed1").text = this.tfSpeed[0].text;
		movieClip.getChildByName<MovieClip>("mcSvolazSpeed").getChildByName<TextField>("tfSpeedLabel").text = "Km/h";
		movieClip.getChildByName<MovieClip>("mcScoreText").getChildByName<TextField>("tfLabel").text = "+" + this.scoreToAdd.ToString();
		movieClip.x = (float)flyierOptions.x;
		movieClip.y = (float)flyierOptions.y;
		MovieClip mcText = movieClip.getChildByName<MovieClip>("mcText");
		if (mcText != null)
		{
			this.localizationUtils.AddTranslationText(mcText.getChildByName<TextField>("tfLabel"), flyierOptions.flyierText);
		}
		if (movieClip.getChildByName<MovieClip>("mcTextFX") != null)
		{
			this.localizationUtils.AddTranslationText(movieClip.getChildByName<MovieClip>("mcTextFX").getChildByName<TextField>("tfLabel"), flyierOptions.flyierText);
		}
		this.mcIngame.addChildAt(movieClip, 8);
		movieClip.gotoAndPlay(1);
		this.flyiersList.Add(movieClip);
		movieClip.addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopSpeedFlyier));
	}

	/// <summary>
	/// The score is read back from the flyer's own label. int.Parse accepts the leading sign, so
	/// "+187" gives 187. After that the clip is cleaned up like any other flyer.
	/// </summary>
	public void StopSpeedFlyier(CEvent evt)
	{
		MovieClip movieClip = evt.currentTarget as MovieClip;
		movieClip.gotoAndStop("end");
		movieClip.visible = false;
		// Pays the amount this flyer shows, so a second good-speed flyer created before this one
		// ends does not change it.
		this.gameManager.AddToScore(int.Parse(movieClip.getChildByName<MovieClip>("mcScoreText").getChildByName<TextField>("tfLabel").text));
		this.flyiersList.Remove(movieClip);
		movieClip.parent.removeChild(movieClip);
	}

	public void StopFirstAtCkpFlyier(CEvent evt)
	{
		MovieClip movieClip = evt.currentTarget as MovieClip;
		movieClip.gotoAndStop("end");
		movieClip.visible = false;
		// This fixed 200 is the value CreateFlyier writes as "+200" into the checkpoint flyer.
		this.gameManager.AddToScore(200);
		this.flyiersList.Remove(movieClip);
		movieClip.parent.removeChild(movieClip);
	}

	/// <summary>
	/// Unlike the other flyers, this one goes on the stage, not mcIngame, so its coordinates are
	/// screen pixels. It gets no "end" frame script and no gotoAndPlay, so it stays until
	/// StopWrongWayFlyier removes it. The name it is given is how that method finds it.
	/// </summary>
	private void CreateWrongWayFlyier()
	{
		MovieClip movieClip = new MovieClip("Flash/turbo_racing_3.swf:mcSvolazWrongWayClass");
		this.localizationUtils.AddTranslationText(movieClip.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfLabel"), "{wrong_way}");
		movieClip.name = "wrongWayFlyier";
		// Centred across the screen, at 30% of its height.
		movieClip.x = UnityEngine.Screen.width * 0.5f;
		movieClip.y = UnityEngine.Screen.height * 0.3f;
		this.flyiersList.Add(movieClip);
		this.stage.addChild(movieClip);
	}

	/// <summary>
	/// Returns at once when no wrong-way flyer is on the stage, so it can be called repeatedly.
	/// Otherwise it hides, untracks and detaches the clip found by that name.
	/// </summary>
	private void StopWrongWayFlyier()
	{
		if (this.stage.getChildByName<MovieClip>("wrongWayFlyier") == null)
		{
			return;
		}
		this.stage.getChildByName<MovieClip>("wrongWayFlyier").visible = false;
		this.flyiersList.Remove(this.stage.getChildByName<MovieClip>("wrongWayFlyier"));
		this.stage.removeChild(this.stage.getChildByName<MovieClip>("wrongWayFlyier"));
	}

	/// <summary>
	/// Stops every tracked flyer, including the wrong-way one, since it is in flyiersList too.
	/// Clips keep their current frame, so UnpauseFlyiers resumes them from there.
	/// </summary>
	private void PauseFlyiers()
	{
		if (this.flyiersList.Count > 0)
		{
			foreach (MovieClip movieClip in this.flyiersList)
			{
				movieClip.stop();
			}
		}
	}

	private void UnpauseFlyiers()
	{
		if (this.flyiersList.Count > 0)
		{
			foreach (MovieClip movieClip in this.flyiersList)
			{
				movieClip.play();
			}
		}
	}

	/// <summary>
	/// mcSpeed itself is always set visible. Only its unit label follows the flag, so the speed
	/// digits' container stays on screen in both modes. The tfSpeed loop expects exactly three
	/// digit fields, the same count UpdateSpeed fills.
	/// </summary>
	public void HideShowIngame(bool _visible)
	{
		this.mcIngame.getChildByName<MovieClip>("mcTime").visible = _visible;
		this.mcIngame.getChildByName<MovieClip>("mcScore").visible = _visible;
		this.mcIngame.getChildByName<MovieClip>("mcPosition").visible = _visible;
		this.mcIngame.getChildByName<MovieClip>("mcSpeed").visible = true;
		this.mcIngame.getChildByName<MovieClip>("mcSpeed").getChildByName<TextField>("tfSpeedLabel").visible = _visible;
		this.mcIngame.getChildByName<TextField>("tfLevel").visible = _visible;
		this.mcAchiev.visible = _visible;
		this.mcProgressBar.visible = _visible;
		this.mcPlayerCheck.visible = _visible;
		for (int i = 0; i < this.mcOpponentChecks.Count; i++)
		{
			this.mcOpponentChecks[i].visible = _visible;
		}
		this.mcTurboBar.visible = _visible;
		for (int j = 0; j < 3; j++)
		{
			this.tfSpeed[j].visible = _visible;
		}
		for (int k = 0; k < this.mcCheckpoints.Length; k++)
		{
			this.mcCheckpoints[k].visible = _visible;
		}
		for (int l = 0; l < this.mcSpeedTraps.Length; l++)
		{
			this.mcSpeedTraps[l].visible = _visible;
		}
	}

	/// <summary>
	/// RemovePopup is called until it returns null, which removes every popup. The loop remembers
	/// the last tutorial name it yields, and only that one is shown again. For example, if the
	/// removals are A, tutX, B, tutY, then only tutY comes back.
	/// </summary>
	private void RemoveAllPopupsExceptTutorial()
	{
		string lastTutorial = null;
		for (string popupName = this.RemovePopup(); popupName != null; popupName = this.RemovePopup())
		{
			if (this.IsAPopupTutorial(popupName))
			{
				lastTutorial = popupName;
			}
		}
		if (lastTutorial != null)
		{
			this.ShowPopup(lastTutorial);
		}
	}

	/// <summary>
	/// Switches only the score and time labels and values. The other HUD parts are handled in
	/// HideShowIngame.
	/// </summary>
	public void SetIngameInterfaceVisibility(bool visible = true)
	{
		this.tfScoreLabel.visible = visible;
		this.tfScore.visible = visible;
		this.tfTimeLabel.visible = visible;
		this.tfTime.visible = visible;
	}

	/// <summary>
	/// btHelpEnabled stores the last applied state, so SetupButton or DisableButton runs only when
	/// the state actually changes and not on every call.
	/// </summary>
	private void EnableBtnHelp(bool _enable)
	{
		if (this.btHelpEnabled != _enable)
		{
			if (_enable)
			{
				this.SetupButton(this.btHelp);
			}
			else
			{
				this.DisableButton(this.btHelp);
			}
			this.btHelpEnabled = _enable;
		}
	}

	private void EnableBtnQuit(bool _enable)
	{
		if (this.btQuitEnabled != _enable)
		{
			if (_enable)
			{
				this.SetupButton(this.btQuit);
			}
			else
			{
				this.DisableButton(this.btQuit);
			}
			this.btQuitEnabled = _enable;
		}
	}

	/// <summary>
	/// The texts are rewritten only when the race position changes. For example, going from 3 to 2
	/// sets tfPos to "2" and the suffix key to "{hud_nd}".
	/// </summary>
	private void UpdatePlayerPosition()
	{
		if (this.playerRaceData.Position != this.interfacePlayerPos)
		{
			this.interfacePlayerPos = this.playerRaceData.Position;
			this.SetRacePositionTexts(this.interfacePlayerPos);
			this.tfPos.text = this.interfacePlayerPos.ToString();
		}
	}

	/// <summary>
	/// Only positions 1, 2 and 3 get their own suffix key. Any other value, such as 4 or 12, falls
	/// to "{hud_th}".
	/// </summary>
	private void SetRacePositionTexts(int pos)
	{
		switch (pos)
		{
		case 1:
			this.localizationUtils.AddTranslationText(this.tfPosLetters, "{hud_st}");
			return;
		case 2:
			this.localizationUtils.AddTranslationText(this.tfPosLetters, "{hud_nd}");
			return;
		case 3:
			this.localizationUtils.AddTranslationText(this.tfPosLetters, "{hud_rd}");
			return;
		default:
			this.localizationUtils.AddTranslationText(this.tfPosLetters, "{hud_th}");
			return;
		}
	}

	/// <summary>
	/// Plays the achievement icon animation from frame 1. When it reaches the "stop" label, it is
	/// frozen there and achievPopupTimer records the master clock's total time at that moment.
	/// </summary>
	private void ShowAchievementsPopup()
	{
		this.mcAchievIcoSvolazzAnim.visible = true;
		this.mcAchievIcoSvolazzAnim.gotoAndPlay(1);
		this.mcAchievIcoSvolazzAnim.addFrameScript("stop", delegate(CEvent n)
		{
			this.mcAchievIcoSvolazzAnim.gotoAndStop("stop");
			this.achievPopupTimer = TimeManager.Instance.MasterSource.TotalTime;
		});
	}

	/// <summary>
	/// Left-pads the speed with spaces to three characters and puts one character in each field.
	/// For example, 7 becomes "  7", 45 becomes " 45" and 187 becomes "187". With four or more
	/// digits only the first three are shown. A speed of 1234 shows "123".
	/// </summary>
	public void UpdateSpeed(int speed)
	{
		string text = speed.ToString();
		if (text.Length == 1)
		{
			text = "  " + text;
		}
		else if (text.Length == 2)
		{
			text = " " + text;
		}
		for (int i = 0; i < 3; i++)
		{
			this.tfSpeed[i].text = text[i].ToString();
		}
	}

	/// <summary>
	/// Each HUD slot whose icon's current label matches the achievement label is marked done. Its
	/// star string is set to "on" and both star clips go to frame 2. achAlreadyDone then makes the
	/// failure handlers skip that slot.
	/// </summary>
	private void AchievementCompleted(TR3_Achievements.AchievementType achType)
	{
		this.soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.achiev_ok);
		this.bonusCompletedNum++;
		string achievementLabel = this.GetAchievementLabel(achType);
		for (int i = 0; i < this.mcAchievIcons.Length; i++)
		{
			if (this.mcAchievIcons[i].currentLabel.Equals(achievementLabel))
			{
				this.currentLevelStars[i] = "on";
				this.mcPopupStars[i].gotoAndStop(2);
				this.mcStars[i].gotoAndStop(2);
				this.currentLevelAchievs[i].achAlreadyDone = true;
			}
		}
	}

	/// <summary>
	/// A missed speed trap counts as failing any speed achievement shown in the HUD slots.
	/// </summary>
	private void OnVeloxBad(TR3_GameManager.VeloxData veloxData)
	{
		this.OnAchievementVeloxFailed();
	}

	/// <summary>
	/// Checks the three slots for the label "ach_speed". A slot already failed or already done is
	/// skipped, so each slot fails at most once. For a matching slot, the HUD icon plays its
	/// negative overlay, which StopAchievAnim freezes at "end", and the popup copy shows the
	/// overlay without playing it. The failure sound plays once for each slot that fails.
	/// </summary>
	private void OnAchievementVeloxFailed()
	{
		for (int i = 0; i < 3; i++)
		{
			if (this.mcAchievIcons[i].currentLabel.Equals("ach_speed") && !this.currentLevelAchievs[i].failed && !this.currentLevelAchievs[i].achAlreadyDone)
			{
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").gotoAndPlay(1);
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopAchievAnim));
				this.mcPopupAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.currentLevelAchievs[i].failed = true;
				this.soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.achiev_failed);
			}
		}
	}

	/// <summary>
	/// Same steps as OnAchievementVeloxFailed, applied to slots labelled "ach_bonus".
	/// </summary>
	private void OnAchievementBonusFailed()
	{
		for (int i = 0; i < 3; i++)
		{
			if (this.mcAchievIcons[i].currentLabel.Equals("ach_bonus") && !this.currentLevelAchievs[i].failed && !this.currentLevelAchievs[i].achAlreadyDone)
			{
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").gotoAndPlay(1);
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopAchievAnim));
				this.mcPopupAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.currentLevelAchievs[i].failed = true;
				this.soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.achiev_failed);
			}
		}
	}

	/// <summary>
	/// Same steps as OnAchievementVeloxFailed, applied to slots labelled "ach_pos".
	/// </summary>
	private void OnAchievementArriveFirstFailed()
	{
		for (int i = 0; i < 3; i++)
		{
			if (this.mcAchievIcons[i].currentLabel.Equals("ach_pos") && !this.currentLevelAchievs[i].failed && !this.currentLevelAchievs[i].achAlreadyDone)
			{
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").gotoAndPlay(1);
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopAchievAnim));
				this.mcPopupAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.currentLevelAchievs[i].failed = true;
				this.soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.achiev_failed);
			}
		}
	}

	/// <summary>
	/// Same steps as OnAchievementVeloxFailed, applied to slots labelled "ach_damage".
	/// </summary>
	private void OnAchievementNoCollisionFailed()
	{
		for (int i = 0; i < 3; i++)
		{
			if (this.mcAchievIcons[i].currentLabel.Equals("ach_damage") && !this.currentLevelAchievs[i].failed && !this.currentLevelAchievs[i].achAlreadyDone)
			{
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").gotoAndPlay(1);
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopAchievAnim));
				this.mcPopupAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.currentLevelAchievs[i].failed = true;
				this.soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.achiev_failed);
			}
		}
	}

	/// <summary>
	/// Same steps as OnAchievementVeloxFailed, applied to slots labelled "ach_time".
	/// </summary>
	private void OnAchievementTimeLimitFailed()
	{
		for (int i = 0; i < 3; i++)
		{
			if (this.mcAchievIcons[i].currentLabel.Equals("ach_time") && !this.currentLevelAchievs[i].failed && !this.currentLevelAchievs[i].achAlreadyDone)
			{
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").gotoAndPlay(1);
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopAchievAnim));
				this.mcPopupAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.currentLevelAchievs[i].failed = true;
				this.soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.achiev_failed);
			}
		}
	}

	/// <summary>
	/// Same steps as OnAchievementVeloxFailed, applied to slots labelled "ach_turbo".
	/// </summary>
	private void OnAchievementTurboFailed()
	{
		for (int i = 0; i < 3; i++)
		{
			if (this.mcAchievIcons[i].currentLabel.Equals("ach_turbo") && !this.currentLevelAchievs[i].failed && !this.currentLevelAchievs[i].achAlreadyDone)
			{
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").gotoAndPlay(1);
				this.mcAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").addFrameScript("end", new MovieClipPlayer.FrameCallback(this.StopAchievAnim));
				this.mcPopupAchievIcons[i].getChildByName<MovieClip>("mcAchievmentNeg").visible = true;
				this.currentLevelAchievs[i].failed = true;
				this.soundsManager.SendMessage("PlayGeneralGameSound", TR3_SoundsManager.GeneralGameSounds.achiev_failed);
			}
		}
	}

	/// <summary>
	/// Holds the negative overlay on its "end" label so that it stays visible.
	/// </summary>
	private void StopAchievAnim(CEvent evt)
	{
		MovieClip movieClip = evt.currentTarget as MovieClip;
		movieClip.gotoAndStop("end");
	}

	/// <summary>
	/// Lowers eliminationRiskPos by one for each elimination, whatever vehicle is named.
	/// </summary>
	private void OnOpponentElimination(string vehicleName)
	{
		this.eliminationRiskPos--;
	}
}
