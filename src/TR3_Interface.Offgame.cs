/*
 * Runs the out-of-game screens of a state-machine UI. Clicks on Flash-style movie clips switch
 * `State` among pages (start, garage, race choice, reward pages), set the language-selector flags,
 * or start coroutines that stream and load scenes while showing progress. Shared fields carry
 * decisions from one handler to the next: `State`, `startLevelMsg`, `lastReward`,
 * `inWonderingMode` and `languageEventsCounter`. For example, the loading page picks a scene from
 * `startLevelMsg`, and `LoadLevel` later passes that same message to the managers. Each scene load
 * waits until streaming allows the scene, detaches the manager object's grandparent so it survives
 * the switch, then loads asynchronously one frame at a time.
 */
using UnityEngine;
using System.Collections;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.text;
using pumpkin.events;
using pumpkin.utils;

public partial class TR3_Interface : FiniteStateMachine {

    /// <summary>
    /// Shared click handler. The clicked clip is shown on its "dn" frame and a click sound is
    /// requested before the switch on the clip's name picks the action. A name not listed gets only
    /// that frame change and sound.
    /// </summary>
    public void OnOffgameBtnsClick(CEvent evt) {
        MovieClip btn = evt.currentTarget as MovieClip;
        btn.gotoAndStop("dn");
        offgameSoundsManager.SendMessage("PlayClick");

        switch(btn.name){
            case "btMenu":
                State = StartPage;
                break;
            case "btBack":
                // From the start page, back hides the offgame overlay and restores the help button
                // and the nav bar. From any of the three reward pages it closes the help panel. In
                // other states it does nothing.
                if(State==StartPage){
                    mcOffgame.visible = false;
                    btHelp.visible = true;
                    InitNavBarButtons(mcStartpage);
                }else if(State==RewardPage || State==NegRewardPage || State==FinalRewardPage){
                    HideOffgameHelp();
                }
                break;
            case "mcNorronorLogo":
            case "mcNorronor":
                // The logo opens an external page through browser JavaScript, except while the
                // in-game page is active.
                if(State!=IngamePage)
                    Application.ExternalEval("window.open('http://www.moregames.example','_blank')");
                break;
            case "btContinue":
                // After the last reward the garage, too, leads on to the final reward page.
                if(State==Garage)
                    State = lastReward ? FinalRewardPage : ChooseRace;
                break;
            case "btContinueToRace":
                // A race starts only in wondering mode with a chosen level; a negative
                // `selectedLevelInWonderingMode` means no level has been chosen.
                if (State == ChooseRace && inWonderingMode && selectedLevelInWonderingMode >= 0) {
                    gameObject.SendMessage("StartLevelFromChooseRace", new StartLevelMessage(selectedLevelInWonderingMode, false));
                }
                break;
            case "btTryAgain":
            case "btRewardContinue":
                // Retry and continue on a reward page both go to the final reward page after the
                // last reward, and otherwise back to race choice.
                if(lastReward)
                    State = FinalRewardPage;
                else
                    State = ChooseRace;
                break;
            case "btNegRewardGarage":
            case "btRewardGarage":
                LoadGarage();
                break;
            case "btRewardRestart":
                // Sends the same start message as `btContinueToRace`, for the level held in
                // `selectedLevelInWonderingMode`.
                gameObject.SendMessage("StartLevelFromChooseRace", new StartLevelMessage(selectedLevelInWonderingMode, false));
                break;
            case "btPlayAgain":
                State = StartPage;
                break;
            case "btGarage":
                LoadGarage();
                break;
            case "btHighscore":
                // Highscores are shown by the object tagged GameManagers, with 0 and the mode
                // label as arguments.
                GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", new NorronorAPIManager.HighscoreData(0, "Standard Mode")); break;
        }
    }

    /// <summary>
    /// Hover and leave keep the three-label button scheme: "ov" while the pointer is over the clip,
    /// "up" after it leaves, and "dn" set on click.
    /// </summary>
    public void OnOffgameBtnsEnter(CEvent evt) {
        MovieClip btn = evt.currentTarget as MovieClip;
        btn.gotoAndStop("ov");
    }

    public void OnOffgameBtnsLeave(CEvent evt) {
        MovieClip btn = evt.currentTarget as MovieClip;
        btn.gotoAndStop("up");
    }

    /// <summary>
    /// Small buttons consist of a body plus right, left and fill parts, and all of them use the
    /// same frame labels. One label must therefore be set on all four to keep them in step. A
    /// missing child name makes a call on null.
    /// </summary>
    public void SetSmallButtonChildrenState(MovieClip mc, string stateLabel){
        mc.gotoAndStop(stateLabel);
        mc.getChildByName<MovieClip>("mcButtonSmallRightUp").gotoAndStop(stateLabel);
        mc.getChildByName<MovieClip>("mcButtonSmallLeftUp").gotoAndStop(stateLabel);
        mc.getChildByName<MovieClip>("mcButtonSmallFillUp").gotoAndStop(stateLabel);
    }

    #region Multilanguage

    /// <summary>
    /// Finds the language selector on the start page, shows the flag for the current language, and
    /// wires the flag's click and hover; the per-mode switch then adjusts this setup. It must run
    /// after `mcStartpage` is built. It clears `firstTimeInStartPage` at the end, so first-visit
    /// actions run only once.
    /// </summary>
    private void InitMultilinguageInterface() {

        mcLanguageSelectorModule = mcStartpage.getChildByName<MovieClip>("mcLanguageSelectorModule");
        mcLangFlags = mcLanguageSelectorModule.getChildByName<MovieClip>("mcLangFlags");
        // The module's frame number is the numeric value of `langSelType`, so the clip's frames
        // must follow the enum's order.
        mcLanguageSelectorModule.gotoAndStop((int)langSelType);

        mcLangFlags.gotoAndStop(Localizations.Instance.currentLanguage.ToUpper());
        mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;

        mcLangFlags.addEventListener(MouseEvent.CLICK, OnFlagsClick);
        mcLangFlags.addEventListener(MouseEvent.MOUSE_ENTER, OnLangEnter);
        mcLangFlags.addEventListener(MouseEvent.MOUSE_LEAVE, OnLangLeave);

        // `langNotEN` tests the validated form of `mcLanguage`, while the other tests here use
        // `mcLanguage` as it is.
        bool langNotEN = !Localizations.Instance.CheckValidLanguage(Localizations.Instance.mcLanguage).Equals("en");

        switch (langSelType) {
            case LangSelectorType.mono:
                mcLanguageSelectorModule.visible = Localizations.Instance.mcLanguage != "en";
                mcLanguageSelectorModule.visible = langNotEN;

                // In mono mode the flag shows the language a click would switch to: the
                // `mcLanguage` flag while another language is current, and "EN" while `mcLanguage`
                // is current.
                if (Localizations.Instance.currentLanguage != Localizations.Instance.mcLanguage) {
                    mcLangFlags.gotoAndStop(Localizations.Instance.mcLanguage.ToUpper());
                } else {
                    mcLangFlags.gotoAndStop("EN");
                }
                mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
                if (firstTimeInStartPage) {
                    // On the first visit exactly one tracking request is sent. This branch also
                    // increments `languageEventsCounter`, which `OnFlagsClick` checks against 1
                    // and 2 before sending its follow-up events.
                    if (Localizations.Instance.mcLanguage != "en" && langNotEN) {
                        StartCoroutine(LaunchLangEvent(turboracing3_non_en));
                        languageEventsCounter++;
                    } else if (Localizations.Instance.mcLanguage == "jp") {
                        StartCoroutine (LaunchLangEvent (turboracing3_jp_version_only));
                    } else if (Localizations.Instance.mcLanguage == "cs") {
                        StartCoroutine (LaunchLangEvent (turboracing3_cs_version_only));
                    } else if (Localizations.Instance.mcLanguage == "in") {
                        StartCoroutine (LaunchLangEvent (turboracing3_in_version_only));
                    } else {
                        StartCoroutine (LaunchLangEvent (turboracing3_en_version_only));
                    }
                }
                break;

            // Menu mode: each child named mcLangN (N counted from 1) is stored in `mcLang[N-1]`
            // and shown on frame N, so `mcLang`'s length sets how many flags are looked up. The
            // menu stays hidden until the main flag is clicked.
            case LangSelectorType.menu:
                mcFlagMenuAnim = mcLanguageSelectorModule.getChildByName<MovieClip>("mcFlagMenuAnim");
                mcFlagMenuAnim.gotoAndStop(1);
                mcFlagMenu = mcFlagMenuAnim.getChildByName<MovieClip>("mcFlagMenu");
                for (int i = 0; i < mcLang.Length; i++) {
                    mcLang[i] = mcFlagMenu.getChildByName<MovieClip>("mcLang" + (i + 1));
                    mcLang[i].gotoAndStop(i + 1);
                    mcLang[i].addEventListener(MouseEvent.CLICK, OnLangClick);
                    mcLang[i].addEventListener(MouseEvent.MOUSE_ENTER, OnLangEnter);
                    mcLang[i].addEventListener(MouseEvent.MOUSE_LEAVE, OnLangLeave);
                    mcLang[i].getChildByName<MovieClip>("mcFlagOver").visible = false;
                }
                mcFlagMenuAnim.visible = false;
                break;

            // Popup mode uses the same flag setup, but the popup opens by itself on the first
            // start-page visit. While it is open, `disableInputForLang` keeps the main flag from
            // showing hover.
            case LangSelectorType.popup:
                mcFlagPopup = mcLanguageSelectorModule.getChildByName<MovieClip>("mcFlagPopup");
                for (int i = 0; i < mcLang.Length; i++) {
                    mcLang[i] = mcFlagPopup.getChildByName<MovieClip>("mcLang" + (i+1));
                    mcLang[i].gotoAndStop(i + 1);
                    mcLang[i].addEventListener(MouseEvent.CLICK, OnLangClick);
                    mcLang[i].addEventListener(MouseEvent.MOUSE_ENTER, OnLangEnter);
                    mcLang[i].addEventListener(MouseEvent.MOUSE_LEAVE, OnLangLeave);
                    mcLang[i].getChildByName<MovieClip>("mcFlagOver").visible = false;
                }
                mcFlagPopup.visible = firstTimeInStartPage;
				disableInputForLang = mcFlagPopup.visible;

                // Closing the popup hides it and clears `disableInputForLang`, so the main flag
                // reacts to hover again.
                mcFlagPopup.getChildByName<MovieClip>("mcClosePopup").addEventListener(MouseEvent.CLICK, (n) => {
                    mcFlagPopup.visible = false;
					disableInputForLang = false;
                });
                break;

            // English-only mode forces `currentLanguage` to "en", hides the main flag and removes
            // the listeners added above, so the flag no longer reacts.
            case LangSelectorType.eng:
                mcLangFlags.gotoAndStop("en");
                mcLangFlags.visible = false;
                
                Localizations.Instance.currentLanguage = "en";

                mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;

                mcLangFlags.removeAllEventListeners(MouseEvent.CLICK);
                mcLangFlags.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
                mcLangFlags.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
                break;
        }
        firstTimeInStartPage = false;
	}
	#endregion

    #region MultilanguageButtons

    void MultilanguageExec() {
        // Runs each frame on the start page. In menu mode, a mouse press that lands on no menu
        // flag and not on the main flag closes the open menu. The hover overlays serve as the hit
        // test.
        if (Input.GetMouseButtonDown(0) && langSelType == LangSelectorType.menu && !AnyLangFlagHovered() && !mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible) {
            mcFlagMenuAnim.gotoAndStop("end");
            mcFlagMenuAnim.visible = false;
        }
    }

    /// <summary>
    /// Returns true when at least one menu flag shows its hover overlay, that is, when the
    /// pointer is over a flag.
    /// </summary>
    bool AnyLangFlagHovered() {
        bool flagHovered = false;
        for (int i = 0; i < mcLang.Length; i++) {
            if (mcLang[i].getChildByName<MovieClip>("mcFlagOver").visible) {
                flagHovered = true;
            }
        }
        return flagHovered;
    }

    /// <summary>
    /// Handles a pick from the menu or the popup. The picked flag's frame label, lowercased, is the
    /// language code, and uppercased it is the label for the main flag. For example, label "fr"
    /// sets `currentLanguage` to "fr" and shows frame "FR" on the main flag.
    /// </summary>
    void OnLangClick(CEvent evt) {
        if (!inputEnabled) {
            return;
        }

        MovieClip btn = evt.currentTarget as MovieClip;

        // `IndexOf` yields -1 for a sender not in `mcLang`; in the code here this listener is
        // added only to clips stored in `mcLang`.
        int i = System.Array.IndexOf(mcLang, btn);
        
        Localizations.Instance.currentLanguage = mcLang[i].currentLabel.ToLower();
        
        mcLangFlags.gotoAndStop(mcLang[i].currentLabel.ToUpper());

        if (langSelType == LangSelectorType.menu) {
            // Flags Menu
            mcFlagMenuAnim.gotoAndPlay("stop");
            // Plays the closing part of the menu animation; on reaching "end" the frame script
            // stops the clip there and hides it.
            mcFlagMenuAnim.addFrameScript("end", (n) => {
                mcFlagMenuAnim.gotoAndStop("end");
                mcFlagMenuAnim.visible = false;
            });
		}
		
		if (langSelType == LangSelectorType.popup) {
            // Flags Popup  
            mcFlagPopup.visible = false;
			disableInputForLang = false;
		}

        // The language change runs after `currentLanguage` is set and the selector has been
        // closed.
        Localizations.Instance.changeLanguage(mcLang[i].currentLabel.ToLower());
        
        mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
	}

	void OnLangEnter(CEvent evt) {
		if (!inputEnabled) {return;}

        MovieClip btn = evt.currentTarget as MovieClip;

        // While the popup is open, the main flag shows no hover, but the flags inside the popup
        // still do.
        if (btn.name.Equals("mcLangFlags") && disableInputForLang) {return;}

        btn.getChildByName<MovieClip>("mcFlagOver").visible = true;
    }

	void OnLangLeave(CEvent evt) {
		if (!inputEnabled) {return;}

        MovieClip btn = evt.currentTarget as MovieClip;
        btn.getChildByName<MovieClip>("mcFlagOver").visible = false;
    }
	
	/// <summary>
	/// Records a language event by sending a POST with a one-byte body to the given address. The
	/// coroutine only waits for the request to finish and reads no reply.
	/// </summary>
	IEnumerator LaunchLangEvent(string langEvt) {
		byte[] postBody = new byte[1];
		WWW wwwLangEvent = new WWW(langEvt, postBody);
		// DEBUG
		Debug.Log("LAUNCH EVENT: " + langEvt);
		yield return wwwLangEvent;
	}

    void OnFlagsClick(CEvent evt) {
        if (!inputEnabled) {
            return;
        }

        switch (langSelType) {
            case LangSelectorType.mono:

                mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
                
                // Mono mode toggles between `mcLanguage` and English. A click while English is
                // current returns to `mcLanguage` and shows EN; a click while `mcLanguage` is
                // current switches to English and shows `mcLanguage`'s flag.
                if (Localizations.Instance.currentLanguage != Localizations.Instance.mcLanguage) {
                    
                    Localizations.Instance.changeLanguage(Localizations.Instance.mcLanguage);
                    
                    mcLangFlags.gotoAndStop("EN");

                    // `languageEventsCounter` orders the tracking. The English click sends its
                    // event only at 1 and moves the counter to 2; the return sends only at 2 and
                    // moves it to 3. So each event is sent at most once, and the return event only
                    // after the English one.
                    if (languageEventsCounter == 2) {
                        StartCoroutine(LaunchLangEvent(turboracing3_return_to_original_language));
                        // increment count to avoid to launch the igene another time
                        languageEventsCounter++;
                    }
                } else if (Localizations.Instance.currentLanguage != "en") {

                    Localizations.Instance.changeLanguage("en");

					mcLangFlags.gotoAndStop(Localizations.Instance.mcLanguage.ToUpper());

					if (languageEventsCounter == 1) {
						StartCoroutine(LaunchLangEvent(turboracing3_click_en_flag));
                        // increment count to avoid to launch the igene another time
						languageEventsCounter++;
					}
				}
                break;

            case LangSelectorType.menu:
                // Menu mode toggles the menu. If the animation rests on "stop" (menu open), it
                // plays on and halts at "end". Otherwise the menu is shown, played from frame 1
                // and halted at "stop".
                if (mcFlagMenuAnim.currentLabel == "stop") {
                    mcFlagMenuAnim.gotoAndPlay("stop");
                    mcFlagMenuAnim.addFrameScript("end", (n) => {
                        mcFlagMenuAnim.gotoAndStop("end");
                    });
                } else {
                    mcFlagMenuAnim.visible = true;
                    mcFlagMenuAnim.gotoAndPlay(1);
                    mcFlagMenuAnim.addFrameScript("stop", (n) => {
                        mcFlagMenuAnim.gotoAndStop("stop");
                    });
                }
                break;

            case LangSelectorType.popup:
                // Flags Popup    
                mcFlagPopup.visible = true;
				disableInputForLang = true;
                break;
        }
    }
	#endregion

	#region SceneManagement
    /// <summary>
    /// Waits each frame until streaming allows the scene, then notifies the parent, loads
    /// asynchronously, clears the stage, waits one more frame and passes `startLevelMsg` to the
    /// managers.
    /// </summary>
    IEnumerator LoadLevel(string name) {

		//Check if the level streaming is done
        // Two-phase progress display: streaming fills 0 to 10 percent and the async load fills 10
        // to 100, so streamPerc 0.5 shows 5% and the label and bar frame stay continuous across
        // the two loops.
        while(!Application.CanStreamedLevelBeLoaded(name)){
            //Check the progress of this level from 0.0  to 1.0
            float streamPerc = Application.GetStreamProgressForLevel(name);

            if (tfLoading != null) {
                tfLoading.text = (Mathf.RoundToInt(streamPerc * 10)).ToString() + "%";
            }
            if (mcLoadingBar != null) {
                mcLoadingBar.gotoAndStop(Mathf.RoundToInt(streamPerc * 10));
            }

            yield return new WaitForEndOfFrame();
        }

        // The parent receives `OnLoadNewLevel` before the scene switch begins.
        transform.parent.SendMessage("OnLoadNewLevel");

        //Load our level
        AsyncOperation asyncOp = Application.LoadLevelAsync(name);

        while (!asyncOp.isDone) {

            if (tfLoading != null) {
                // Second phase: progress 0.5 gives 10 + RoundToInt(45) = 55%, and progress 0
                // starts at 10%, where the streaming phase ended.
                tfLoading.text = (10 + Mathf.RoundToInt(asyncOp.progress*90)).ToString() + "%";
            }

            if (mcLoadingBar != null) {
                mcLoadingBar.gotoAndStop(10 + Mathf.RoundToInt(asyncOp.progress*90));
            }

            yield return new WaitForEndOfFrame();
        }

        // The stage is cleared only after the load completes, so the loading display stays up
        // throughout. One more frame passes before the managers are told.
        ClearStage();

        yield return new WaitForEndOfFrame();

        GameObject.FindGameObjectWithTag("GameManagers").SendMessage("OnLevelStarted_Managers", startLevelMsg);

        // The message's `goToStartPage` flag decides whether the start page follows; otherwise
        // `State` is left unchanged here.
        if(startLevelMsg.goToStartPage) {
            State = StartPage;
        }

    }

    void GoToOffgame() {
        StartCoroutine(ReturnToOffgame("empty_scene"));
    }

    /// <summary>
    /// Sets `State` to `Void` before waiting, so no page is active during the switch. After the
    /// empty scene loads and one more frame passes, the fade is reset and `GoToReward` runs.
    /// </summary>
    IEnumerator ReturnToOffgame(string name) {
        State = Void;

        Debug.Log("ReturnToOffgame " + name);

        while (!Application.CanStreamedLevelBeLoaded(name)) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log("LoadLevelAsync " + name);

        // We have to move game manager to don't be destroyed with this scene

        GameObject.FindGameObjectWithTag("GameManagers").transform.parent.parent = null;

        AsyncOperation asyncOp = Application.LoadLevelAsync(name);

        while (!asyncOp.isDone) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log("WaitForEndOfFrame1 ");

        yield return new WaitForEndOfFrame();

        Debug.Log("WaitForEndOfFrame done");

        ResetFade();

        GoToReward();
    }

    public void LoadGarage() {
        StartCoroutine(LoadingGarage());
    }

    /// <summary>
    /// Follows the same steps as `ReturnToOffgame`. After the garage scene loads, the vehicle is
    /// prepared, one frame passes, and then the managers get `OnGarageStarted_Managers` with
    /// `startLevelMsg`.
    /// </summary>
    IEnumerator LoadingGarage() {
        Debug.Log("LoadingGarage");

        State = LoadingGaragePage;

        string sceneName = "garage";

        while (!Application.CanStreamedLevelBeLoaded(sceneName)) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log("LoadLevelAsync " + sceneName);
        
        // As in `ReturnToOffgame`, the manager hierarchy is unparented before the scene changes.
        GameObject.FindGameObjectWithTag("GameManagers").transform.parent.parent = null;
        
        AsyncOperation asyncOp = Application.LoadLevelAsync(sceneName);

        while (!asyncOp.isDone) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log("############### LoadingGarage");

        garage.PrepareVehicleForGarage();

        yield return new WaitForEndOfFrame();

        GameObject.FindGameObjectWithTag("GameManagers").SendMessage("OnGarageStarted_Managers", startLevelMsg);

        ResetFade();

    }

    #endregion

    #region Empty Page
    /// <summary>
    /// Covers the screen with a fade clip on the UI camera's stage. For an 800 by 600 screen the
    /// clip is scaled 400 by 300 and placed at (-400, -300). `mcFade` and `stage` stay in fields so
    /// exit can remove the clip.
    /// </summary>
    void OnEmptyPageEnter(FSMObject self, float time) {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        Debug.Log("################# OnEmptyPageEnter");

        mcFade = new MovieClip("Flash/Utils.swf:mcFadeClass");
        mcFade.scaleX = Screen.width / 2f;
        mcFade.scaleY = Screen.height / 2f;
        mcFade.x = -Screen.width / 2f;
        mcFade.y = -Screen.height / 2f;
        mcFade.alpha = 100;
        stage.addChild(mcFade);
    }

    void OnEmptyPageExec(FSMObject self, float time) {

    }

    void OnEmptyPageExit(FSMObject self, float time) {
        // Removes the fade clip added on enter, using the `stage` field set there.
        stage.removeChild(mcFade);
        Debug.Log("################# OnEmptyPageExit");
    }
    #endregion

    #region Loading Page

    /// <summary>
    /// Builds the "loading" overlay, localizes its labels, hides navigation, and starts
    /// `LoadLevel`. A negative `levelIndex` loads empty_scene with `LevelId` 0. Otherwise
    /// `LevelNames[levelIndex]` is loaded and `LevelId` becomes that index, so the index must be
    /// below `LevelNames.Length`.
    /// </summary>
    void OnLoadingEnter(FSMObject self, float time) {

        InitOffgame("loading");

        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfLoadingLabel"), "{loading}");

        HideNavBarButtons(mcOffgame);
        InitHighscoreButton(mcOffgame, false);
        btMenu.visible = false;

        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp1"), "{help1}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp2"), "{help2}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp3"), "{help3}");
        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfHelp4"), "{help4}");

        // `tfLoading` is kept in a field so that `LoadLevel` can update it each frame.
        tfLoading = mcPopupOffgame.getChildByName<TextField>("tfLoading");
        tfLoading.text = "0 %";

        if (startLevelMsg.levelIndex < 0) {

            Debug.Log("loading empty_scene");
            gameManager.LevelId = 0;

            StartCoroutine(LoadLevel("empty_scene"));

        } else {
            gameManager.LevelId = startLevelMsg.levelIndex;
            StartCoroutine(LoadLevel(LevelNames[startLevelMsg.levelIndex]));
        }

    }

    void OnLoadingExec(FSMObject self, float time) {

    }

    void OnLoadingExit(FSMObject self, float time) {
        Debug.Log("LOADING EXIT");
    }

    #endregion

    #region Fade
    /// <summary>
    /// Builds the loading overlay with its back, menu and nav buttons hidden, only when the UI
    /// camera's stage exists.
    /// </summary>
    void InitFade() {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        if (stage != null) {
            InitOffgame("loading");

            btBack = mcPopupOffgame.getChildByName<MovieClip>("btBack");

            HideNavBarButtons(mcOffgame);
            btMenu.visible = false;
            btBack.visible = false;
        }
    }

    /// <summary>
    /// Jumps to `labelToPlay` and plays. On reaching `labelToStop`, `StopFade` stops the clip and
    /// removes it from the stage, so each played fade removes `mcBlackFade`.
    /// </summary>
    void PlayFade(string labelToPlay, string labelToStop) {
        mcBlackFade.gotoAndStop(labelToPlay);
        mcBlackFade.play();
        mcBlackFade.addFrameScript(labelToStop, StopFade);
    }

    void StopFade(CEvent evt) {
        MovieClip clip = evt.currentTarget as MovieClip;
        clip.stop();
        stage.removeChild(clip);
    }
    #endregion

    #region Start Page
    /// <summary>
    /// Resets wondering mode, starts the music, builds the start page on the UI stage and wires its
    /// buttons. Language setup runs last because it needs `mcStartpage` and clears
    /// `firstTimeInStartPage`.
    /// </summary>
    void OnStartEnter(FSMObject self, float time) {

        
        Debug.Log("STARTPAGE enter " + playerData.GetCurrentLevel());
        
        inWonderingMode = false;
        // A career left on its last reward page ends there: no later race leads to the final page.
        lastReward = false;

        offgameSoundsManager.SendMessage("PlayMusic");

        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        mcStartpage = new MovieClip("Flash/turbo_racing_3.swf:mcStartpageClass");
        mcStartpage.gotoAndStop("start");

        stage.addChild(mcStartpage);

        InitOffgameHelp();

        MovieClip menuButtons = mcStartpage.getChildByName<MovieClip>("mcMenuButtons");

        btHighscore = mcStartpage.getChildByName<MovieClip>("btHighscore");

        btPlaySP = menuButtons.getChildByName<MovieClip>("btPlaySP");
        btContinueSP = menuButtons.getChildByName<MovieClip>("btContinueSP");
        btChoose = menuButtons.getChildByName<MovieClip>("btChoose");        
        btMoreGames = menuButtons.getChildByName<MovieClip>("btMoreGames");
        btMoreGames.mouseChildrenEnabled = true;

        localizationUtils.AddTranslationButton(btPlaySP, "{sp_play}", LocalizedButton.Alignment.left, true);
        localizationUtils.AddTranslationButton(btContinueSP, "{sp_continue}", LocalizedButton.Alignment.left, true);
        localizationUtils.AddTranslationButton(btChoose, "{quick_race}", LocalizedButton.Alignment.left, true);

        // Continue is shown only for current levels 1 through `LevelNames.Length` - 1. With 10
        // names, levels 1 to 9 show it; 0 and 10 hide it.
        btContinueSP.visible = playerData.GetCurrentLevel() >= 1 && playerData.GetCurrentLevel() < LevelNames.Length;
        btHighscore.visible = true;
        // Quick race appears only when the wondering-mode level is 0 or more.
        btChoose.visible = playerData.WonderingModeLevel() >= 0;
       
		mcNorronorLogo = mcStartpage.getChildByName<MovieClip>("mcNorronor");

		// Adds the logo's click listener only when the clip has no click listener yet.
		if(!mcNorronorLogo.hasEventListener(MouseEvent.CLICK)){
			mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
		}

        SetupOffgameButton(btHighscore, string.Empty);

        localizationUtils.AddTranslationButton(btMoreGames, "{moregames}", LocalizedButton.Alignment.left, true);

        InitNavBarButtons(mcStartpage);
        // Init Score

        gameManager.Score = playerData.GetTotalScore();

        // Init multilanguage

		InitMultilinguageInterface();
    }

    void OnStartExec(FSMObject self, float time) {
        // Runs every frame on the start page so that a click outside can close the flag menu.
        MultilanguageExec();
    }

    /// <summary>
    /// Removes the listeners of three buttons, takes the start page, offgame and help clips off the
    /// stage, and drops `mcStartpage`.
    /// </summary>
    void OnStartExit(FSMObject self, float time) {
        RemoveAllEventFromButton(btPlaySP);
        RemoveAllEventFromButton(btContinueSP);
        RemoveAllEventFromButton(btMoreGames);
        stage.removeChild(mcStartpage);
        stage.removeChild(mcOffgame);
        stage.removeChild(mcOffgameHelp);
        mcStartpage = null;
		// Exiting start page, drop focus and allow input again
		disableInputForLang = false;
    }

    #endregion
}
