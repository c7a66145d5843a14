/*
 * Handles a track pickup: when the local player's object enters its trigger during a race, it
 * grants score or turbo and then hides itself until a restart message brings it back. The manager
 * references are found on the level-start message, so a pickup depends on that message arriving
 * before any contact.
 */
using UnityEngine;
using DALTETEC.Math;

public class Bonus : MonoBehaviour
{
    public enum BonusType { MONEY, TURBO };

    public BonusType bonusType;

    protected TR3_GameManager gameManager;
    protected TR3_SoundsManager soundsManager;

    protected Vector3 startPos;

    protected bool _aiEnabled;

    void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
        soundsManager = GameObject.Find("TR3_SoundsManager").GetComponent<TR3_SoundsManager>();
    }

    void OnTriggerEnter(Collider other)
    {
        // While the flag set by IsPlayerAiEnabled is on, no pickup is taken.
        if (_aiEnabled == true)
        {
            return;
        }

        PlayerKeyboardInputs localPlayer = other.gameObject.GetComponent<PlayerKeyboardInputs>();
        // Only objects carrying PlayerKeyboardInputs count; other objects pass through.
        if (localPlayer != null)
        {
            if (gameManager.GameState == TR3_GameManager.GameStates.Race)
            {
                if (bonusType == BonusType.MONEY)
                {
                    gameManager.AddScore(100);
                    LevelRoot.Instance.BroadcastMessage("OnBonusScore");
                }
                else if (bonusType == BonusType.TURBO)
                {
                    // The TurboBoost component must sit on the same object as the player input
                    // component.
                    TurboBoost turboBoost = other.gameObject.GetComponent<TurboBoost>();
                    turboBoost.AddTurbo(100.0f);
                    soundsManager.OnBonusTurbo();
                    gameManager.OnTurbo();
                }
                // Disabling the collider stops further triggers, so the pickup is collected once
                // and stays hidden until OnRestart re-enables it.
                gameObject.collider.enabled = false;
                gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
            }
        }
    }

    public void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
    }
    void OnRestart()
    {
        gameObject.collider.enabled = true;
        gameObject.GetComponentInChildren<MeshRenderer>().enabled = true;
    }
}
