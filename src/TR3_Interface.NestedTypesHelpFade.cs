/*
 * Defines the nested types and partial methods of the interface state machine for the off-game
 * help overlay, the screen fade, the high-score race picker and end-of-race buttons.
 * PlayerPersistentData keeps level, score and tutorial flags in PlayerPrefs, and its Save also
 * saves achievements and garage. The fade is set up once by InitializeFade, started by
 * StartFadeOut or StartFadeIn, and advanced by UpdateFade, which must be called repeatedly. All
 * three share the _fade* fields and mcFade. The help overlay is built hidden by InitOffgameHelp,
 * then toggled by ShowOffgameHelp and HideOffgameHelp.
 */
using System;
using UnityEngine;
using pumpkin.events;
using pumpkin.display;
using pumpkin.text;


public partial class TR3_Interface : FiniteStateMachine
{
    /// <summary>
    /// Carries a level index and whether to return to the start page. The constructor always sets
    /// both fields, so goToStartPage's default of true applies only when a field is later reset or
    /// the type is built some other way.
    /// </summary>
    public class StartLevelMessage
    {
        public StartLevelMessage (int _levelIndex, bool _goToStartPage)
        {
            levelIndex = _levelIndex;
            goToStartPage = _goToStartPage;
        }

        public int levelIndex;
        public bool goToStartPage = true;
    }

    /// <summary>
    /// Progress state mirrored in PlayerPrefs. The constructor calls Load at once, so a new
    /// instance already holds the saved values, and any field whose key is absent keeps its
    /// initializer.
    /// </summary>
    public class PlayerPersistentData
    {
        private int currentLevel;
        private int totalScore;
        private int bestScore;
        private bool tutorialHasBeenShown;
        private bool speedTrapTutorialEnabled = true;
        /// <summary>
        /// A value of -1 means no race is open in the high-score picker, since ShowHighscorePopup
        /// enables races with index &lt;= this value.
        /// </summary>
        private int wonderingModeLevel = -1;

        public PlayerPersistentData()
        {
            Load();
        }

        public int GetTotalScore()
        {
            return totalScore;
        }

        public bool SpeedTrapTutorialEnabled()
        {
            return speedTrapTutorialEnabled;
        }

        public void SetSpeedTrapTutorialEnabled(bool value)
        {
            speedTrapTutorialEnabled = value;
        }

        /// <summary>
        /// Keeps bestScore as a running maximum. For example, with best 500, setting 300 leaves
        /// best at 500 and setting 700 raises it to 700. Nothing is saved until Save is called.
        /// </summary>
        public void SetTotalScore(int newTotalScore)
        {
            totalScore = newTotalScore;
            if (bestScore < totalScore)
            {
                bestScore = totalScore;
            }
        }
        public int GetCurrentLevel()
        {
            return currentLevel;
        }

        public int WonderingModeLevel()
        {
            return wonderingModeLevel;
        }

        public void SetWonderingModeEnabled(int level)
        {
            wonderingModeLevel = level;
        }

        /// <summary>
        /// Advances the level and reports true only when the new index equals the outer class's
        /// LevelsCount. For example, with 5 levels, moving from 3 to 4 returns false and moving
        /// from 4 to 5 returns true. The counter is incremented either way.
        /// </summary>
        public bool NextLevel()
        {
            ++currentLevel;

            if (LevelsCount == currentLevel)
            {
                return true;
            }

            return false;
        }


        public void PrevLevel()
        {
            --currentLevel;
        }

        /// <summary>
        /// Clears only the level and the current total. bestScore, the tutorial flags and the
        /// wondering-mode level are kept, and nothing is written to PlayerPrefs here.
        /// </summary>
        public void Reset()
        {
            currentLevel = 0;
            totalScore = 0;
        }

        public bool TutorialHasBeenShown
        {
            set { tutorialHasBeenShown = value; }
            get { return tutorialHasBeenShown; }
        }

        /// <summary>
        /// Booleans are stored as 1 or 0. The speed-trap tutorial defaults to enabled and the
        /// tutorial-shown flag defaults to false when their keys are missing. The integer keys fall
        /// back to the field's current value.
        /// </summary>
        public void Load()
        {
            speedTrapTutorialEnabled = PlayerPrefs.GetInt("speedTrapTutorialEnabled", 1) == 1;
            currentLevel = PlayerPrefs.GetInt("cl", currentLevel);
            totalScore = PlayerPrefs.GetInt("ts", totalScore);
            Debug.Log("LOAD TOTAL SCORE" + totalScore);
            bestScore = PlayerPrefs.GetInt("bs", bestScore);
            tutorialHasBeenShown = PlayerPrefs.GetInt("tutorialShown", 0) == 1;
            wonderingModeLevel = PlayerPrefs.GetInt("wonderingModeLevel", wonderingModeLevel);
        }

        /// <summary>
        /// Writes every field under the same keys Load reads. It then asks the TR3_Achievements and
        /// Garage components on the object tagged GameManagers to save, so that object must exist.
        /// The final PlayerPrefs.Save flushes all of it to storage in one step.
        /// </summary>
        public void Save()
        {
            PlayerPrefs.SetInt("speedTrapTutorialEnabled", speedTrapTutorialEnabled ? 1 : 0);
            PlayerPrefs.SetInt("cl", currentLevel);
            PlayerPrefs.SetInt("ts", totalScore);
            Debug.Log("SAVE TOTAL SCORE" + totalScore);
            PlayerPrefs.SetInt("bs", bestScore);
            PlayerPrefs.SetInt("tutorialShown", tutorialHasBeenShown ? 1 : 0);
            PlayerPrefs.SetInt("wonderingModeLevel", wonderingModeLevel);
            GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_Achievements>().SaveAchievements();
            GameObject.FindGameObjectWithTag("GameManagers").GetComponent<Garage>().SaveGarage();

            PlayerPrefs.Save();
        }
    }

    public enum LangSelectorType
    {
        eng, mono, menu, popup
    }

    /// <summary>
    /// Builds the help overlay from the SWF symbol and adds it to the stage hidden. The inner popup
    /// starts on the "help" page, and the high-score and car-unlocked popups are hidden. Only the
    /// sound button matching the current SoundsActive state is shown. Both arrow buttons share one
    /// handler because there are only two pages.
    /// </summary>
    void InitOffgameHelp()
    {
        mcOffgameHelp = new MovieClip("Flash/turbo_racing_3.swf:mcOffgameClass");

        mcOffgameHelp.getChildByName<MovieClip>("mcPopupCarUnlocked").visible = false;

        mcPopupOffgameHelp = mcOffgameHelp.getChildByName<MovieClip>("mcPopupOffgame");
        mcPopupOffgameHelp.gotoAndStop("help");

        mcPopupHighScore = mcOffgameHelp.getChildByName<MovieClip>("mcPopupHighscore");
        mcPopupHighScore.visible = false;


        btHelpSoundOff = mcOffgameHelp.getChildByName<MovieClip>("btSoundOff");
        btHelpSoundOn = mcOffgameHelp.getChildByName<MovieClip>("btSoundOn");

        btHelpMenu = mcOffgameHelp.getChildByName<MovieClip>("btMenu");
        btHelpHelp = mcOffgameHelp.getChildByName<MovieClip>("btHelp");

        btHelpLeft = mcPopupOffgameHelp.getChildByName<MovieClip>("btHelpLeft");
        btHelpRight = mcPopupOffgameHelp.getChildByName<MovieClip>("btHelpRight");

        SetupButton(btHelpMenu);
        SetupButton(btHelpSoundOff);
        SetupButton(btHelpSoundOn);

        SetupButton(btHelpLeft, OnHelpBtLeftRightRelease);
        SetupButton(btHelpRight, OnHelpBtLeftRightRelease);


        btHelpSoundOn.visible = SoundsManager.Instance.SoundsActive;
        btHelpSoundOff.visible = !SoundsManager.Instance.SoundsActive;

        localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp1"), "{help1}");
        localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp2"), "{help2}");
        localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp3"), "{help3}");
        localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp4"), "{help4}");

        btHelpBack = mcPopupOffgameHelp.getChildByName<MovieClip>("btBack");
        SetupButton(btHelpBack, OnOffameHelpBtBackRelease);

        btHelpHelp.visible = false;

        btHelpMenu.visible = false;
        stage.addChild(mcOffgameHelp);
        mcOffgameHelp.visible = false;

    }

    /// <summary>
    /// Flips the popup between the "help" and "help2" frames. It then binds translation keys to the
    /// text fields of the page now shown, looking each field up after the frame change. tfHelp2 is
    /// given a different key on the second page.
    /// </summary>
    void OnHelpBtLeftRightRelease(CEvent evt)
    {
        MovieClip bt = evt.currentTarget as MovieClip;
        bt.gotoAndStop("dn");

        mcPopupOffgameHelp.gotoAndStop(mcPopupOffgameHelp.currentLabel.Equals("help") ? "help2" : "help");
        if (mcPopupOffgameHelp.currentLabel.Equals("help"))
        {
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp1"), "{help1}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp2"), "{help2}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp3"), "{help3}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp4"), "{help4}");
        }
        else
        {
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpDiffLabel"), "{help_diff_brief}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpDiff1"), "{help_diff1}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpDiff2"), "{help_diff2}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpDiff3"), "{help_diff3}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelp2"), "{help_achiev_expl}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpAchiev1"), "{help_ach_speed}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpAchiev2"), "{help_ach_pos}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpAchiev3"), "{help_ach_time}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpAchiev4"), "{help_ach_damage}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpAchiev5"), "{help_ach_turbo}");
            localizationUtils.AddTranslationText(mcPopupOffgameHelp.getChildByName<TextField>("tfHelpAchiev6"), "{help_ach_bonus}");
        }
    }

    void OnOffameHelpBtBackRelease(CEvent evt)
    {
        MovieClip bt = evt.currentTarget as MovieClip;
        bt.gotoAndStop("dn");
        HideOffgameHelp();
    }

    /// <summary>
    /// Each time the overlay is shown, InitHighscoreButton is called on it with false.
    /// </summary>
    void ShowOffgameHelp()
    {
        mcOffgameHelp.visible = true;
        InitHighscoreButton(mcOffgameHelp, false);
    }

    void HideOffgameHelp()
    {
        mcOffgameHelp.visible = false;
    }

    /// <summary>
    /// Runs only while _fadeEndTime is positive; -1 marks an idle fade. For example, a start at
    /// t=10 with an end at t=12 going from 0 to 1 gives alpha 0.5 at t=11. Once time passes the
    /// end, alpha snaps to the target and the fade goes idle. If the end is not after the start
    /// (zero distance or zero duration), the target is applied at once.
    /// </summary>
    void UpdateFade()
    {
        if (_fadeEndTime > 0.0f)
        {
            if (_fadeEndTime > _fadeStartTime)
            {
                float time = Time.realtimeSinceStartup;
                float factorEnd = Mathf.Clamp01((time - _fadeStartTime) / (_fadeEndTime - _fadeStartTime));
                float factorStart = 1.0f - factorEnd;

                mcFade.alpha = _fadeStartValue * factorStart + _fadeEndValue * factorEnd;

                if (time > _fadeEndTime)
                {
                    mcFade.alpha = _fadeEndValue;
                    _fadeEndTime = -1.0f;
                }
            }
            else
            {
                mcFade.alpha = _fadeEndValue;
                _fadeEndTime = -1.0f;
            }
        }

    }

    /// <summary>
    /// Must run before any fade call, because the Start methods do nothing while mcFade is null. It
    /// also takes the stage from the overlay camera named "UICamera". The clip starts transparent
    /// with mouseEnabled off so it does not catch input.
    /// </summary>
    public void InitializeFade()
    {
        _fadeEndTime = -1.0f;

        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        mcFade = new MovieClip("Flash/Utils.swf:mcFadeClass");
        mcFade.scaleX = Screen.width / 2.0f;
        mcFade.scaleY = Screen.height / 2.0f;
        mcFade.x = -Screen.width / 2.0f;
        mcFade.y = -Screen.height / 2.0f;
        mcFade.alpha = 0.0f;
        mcFade.mouseEnabled = false;
        stage.addChild(mcFade);
    }

    /// <summary>
    /// Marks the fade idle and detaches mcFade from the stage, but the mcFade field is left set.
    /// </summary>
    private void ResetFade()
    {
        _fadeEndTime = -1.0f;

        if (mcFade == null)
        {
            return;
        }

        stage.removeChild(mcFade);
    }

    /// <summary>
    /// The duration is scaled by the remaining distance to opaque. For example, at alpha 0.4 with a
    /// duration of 2, the fade ends 1.2 seconds later, and at alpha 1 it ends immediately. It uses
    /// realtimeSinceStartup, so time scale does not affect it.
    /// </summary>
    public void StartFadeOut(float duration)
    {
        if (mcFade == null)
        {
            return;
        }

        _fadeStartTime = Time.realtimeSinceStartup;
        _fadeStartValue = mcFade.alpha;
        _fadeEndValue = 1.0f;
        _fadeEndTime = _fadeStartTime + duration * (_fadeEndValue - _fadeStartValue);
    }

    /// <summary>
    /// Mirrors StartFadeOut toward alpha 0, scaled by the current alpha. For example, at alpha 1
    /// with a duration of 0.5, it takes 0.5 seconds.
    /// </summary>
    public void StartFadeIn(float duration)
    {
        if (mcFade == null)
        {
            return;
        }

        _fadeStartTime = Time.realtimeSinceStartup;
        _fadeStartValue = mcFade.alpha;
        _fadeEndValue = 0.0f;
        _fadeEndTime = _fadeStartTime + duration * (_fadeStartValue - _fadeEndValue);
    }

    /// <summary>
    /// Does nothing on the start page. On other states the menu button is shown, and the final,
    /// negative and normal reward pages each add their own continue or retry buttons. This method
    /// only sets buttons visible and never hides any.
    /// </summary>
    public void ShowContinueButtons()
    {
        if (State == StartPage)
        {
            return;
        }

        btMenu.visible = true;

        if (State == FinalRewardPage)
        {
            btPlayAgain.visible = true;
        }
        else if (State == NegRewardPage)
        {
            btTryAgain.visible = true;
        }
        else if (State == RewardPage)
        {
            btRewardContinue.visible = true;
            btRewardRestart.visible = true;
            btRewardGarage.visible = true;
        }
    }

    public void LockInput()
    {
        Debug.Log("####### - LOCKING INPUT");
        inputEnabled = false;
    }

    public void UnlockInput()
    {
        Debug.Log("####### - ENABLING INPUT");
        inputEnabled = true;
    }
    public enum UnlockPopupType
    {
        CarUnlocked, WonderingModeUnloked
    }


    /// <summary>
    /// Rebuilds the race picker each time it opens. Race i (0-based) uses the 1-based names
    /// tfChooseRace{i+1}, level{i+1}_name, mcRace{i+1} and image frame i+1. With a wondering-mode
    /// level of 1, races 1 and 2 are active and the rest are ghosted; with -1, all are ghosted.
    /// </summary>
    private void ShowHighscorePopup()
    {
        int currentOffgameHighscoreUnlockedLevel = playerData.WonderingModeLevel();

        mcPopupHighScore = mcOffgame.getChildByName<MovieClip>("mcPopupHighscore");
        localizationUtils.AddTranslationText(mcPopupHighScore.getChildByName<TextField>("tfChooseRace"), "{select_race_tables}");

        for (int i = 0; i < LevelsCount; i++)
        {
            TextField levelName = mcPopupHighScore.getChildByName<TextField>("tfChooseRace" + (i + 1));
            localizationUtils.AddTranslationText(levelName, "{level" + (i + 1) + "_name}");

            MovieClip btRace = mcPopupHighScore.getChildByName<MovieClip>("mcRace" + (i + 1));
            btRace.getChildByName<MovieClip>("mcImgRace").gotoAndStop(i + 1);
            if (i <= currentOffgameHighscoreUnlockedLevel)
            {
                SetupButton(btRace);
            }
            else
            {
                GhostButton(btRace);
            }
        }

        SetupButton(mcPopupHighScore.getChildByName<MovieClip>("btBack"));
        mcPopupHighScore.visible = true;
    }

    private void HideHighscorePopup()
    {
        mcPopupHighScore.visible = false;
    }

    /// <summary>
    /// Per-achievement display record. failed starts false; the other fields take default values
    /// until assigned.
    /// </summary>
    public class AchievInfo
    {
        public TR3_Achievements.AchievementType type;
        public string mcLabel;
        public bool achAlreadyDone;
        public bool failed;
        public float value;

        public AchievInfo()
        {
            failed = false;
        }
    }

    /// <summary>
    /// Describes one floating message: its kind, its text and an integer screen position.
    /// </summary>
    public class FlyiersOptions
    {
        public enum FlyierType
        {
            GoodEnd, BadEnd, Bonus, Malus, MoreTime, HurryUp, Text, ReadyGo, Points, SpeedGood, SpeedBad, Achievement, StAtCheckPoint, Reckless, SpeedTrapTutorial, VeloxBad, Turbo, OpponentElimination

        }

        public FlyierType type;
        public int x;
        public int y;
        public string flyierText;

        public FlyiersOptions(FlyierType _type, string _text, int _x, int _y)
        {
            type = _type;
            flyierText = _text;
            x = _x;
            y = _y;
        }
    }

}
