/*
 * Counts down the waves left until the next event reward in Event and Arena modes, and shows that
 * count next to the rewards collected so far. In other modes the object disables itself. Stage
 * wave totals from the level become per-stage counts, each killed wave lowers the counter, and
 * when the counter reaches zero the finished stage is reported to the profile. Rewards arrive
 * through the transaction callback, which also clears event buffs once the first stage has been
 * reported.
 */
using System.Linq;
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using UnityEngine;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;


public class SessionEventLevelController : MonoBehaviour
{
    public UIPanel panel;

    public UILabel collectedLabel;
    public UILabel wavesLabel;

    public ParticleSystem fxNewReward;

    /// <summary>
    /// Waves still to kill in the current stage; reaching 0 makes UpdateView advance the stage.
    /// </summary>
    private int _wavesForReward;
    private int _rewards;

    private int[] _waveStages;
    /// <summary>
    /// -1 means no stage has started yet; it equals the number of stages once all have been
    /// reported.
    /// </summary>
    private int _currentStage;

    void Awake()
    {
        // Without a LevelManager the object stays active but subscribes to nothing, so the labels
        // never change.
        if (LevelManager.Instance == null)
            return;

        if (LevelManager.Instance.CurrentMode != GameModes.Event && LevelManager.Instance.CurrentMode != GameModes.Arena)
        {
            gameObject.SetActive(false);
        }
        else
        {
            _waveStages = LevelManager.Instance.CurrentLevel.LevelSL.stages.Select(s => s.wavesCount).ToArray();
            // Turns running totals into per-stage counts. Going from the back keeps each previous
            // total intact while it is still needed, so 3, 7, 12 becomes 3, 4, 5.
            for (int i = _waveStages.Length - 1; i > 0; i--)
            {
                _waveStages[i] -= _waveStages[i - 1];
            }

            panel.enabled = true;
            collectedLabel.text = "0";
            wavesLabel.text = "0";

            GameManager.Instance.onStateChanged += GameManager_StateChanged;
            WavesManager.Instance.onWaveKilled += WavesManager_WaveKilled;

            _currentStage = -1;
        }
    }

    void WavesManager_WaveKilled(object sender, WaveChangedEventArgs e)
    {
        _wavesForReward--;
        UpdateView();
    }

    void GameManager_StateChanged(GameStates gameState, EventArgs e)
    {
        // Reset rewinds to before the first stage. The UpdateView that follows, like any state
        // change while nothing has started, then starts stage 0.
        if (gameState == GameStates.Reset)
        {
            _currentStage = -1;
            _wavesForReward = 0;
        }

        UpdateView();
    }

    void UpdateView()
    {
        // Example with counts 3, 4, 5: the first state change moves from -1 to stage 0 with 3
        // waves. After three kills, stage 0 is reported, the stage becomes 1 and 4 waves remain.
        // After the last stage the index equals the length, and no further reports are made.
        if (_wavesForReward == 0)
        {
            if (_currentStage == -1)
            {
                _currentStage++; 
                _wavesForReward = _waveStages[_currentStage];
            }
            
            else if (_currentStage < _waveStages.Length)
            {
                // The stage just finished is reported before the index moves on; its reward is
                // added later in EventStageComplete_Done.
                ProfileManager.Instance.EventStageComplete(LevelManager.Instance.CurrentLevel, _currentStage).Done += EventStageComplete_Done;

                _currentStage++;
                // Stopping first restarts the effect even if it is still playing.
                fxNewReward.Stop();
                fxNewReward.Play();
         
                if (_currentStage < _waveStages.Length)
                {
                    _wavesForReward = _waveStages[_currentStage];
                }
            }

        }

        collectedLabel.text = _rewards.ToString();
        wavesLabel.text = _wavesForReward.ToString();
    }

    void EventStageComplete_Done(ITransaction sender)
    {
        if (sender.Error != null)
            return;

        // The returned text is parsed as the integer number of rewards to add.
        _rewards += Int32.Parse((sender.GetResult() as ReturnActionResult).Return);
        UpdateView();

        // очищаем бафы ивента - левелы, начавшие ивент, но незаполненные - при достижении первого стейджа
        if (_currentStage == 1)
        {
            LevelStatistic levelStatistic = LevelManager.Instance.CurrentLevel;
            if (levelStatistic.Mode == GameModes.Event || levelStatistic.Mode == GameModes.Arena)
            {
                // реализация обнуления деса в случае выбора арены - когда наступает первый стейдж ивента - обнуляем деки игрока выполненных левелов
                if (LevelManager.Instance.CurrentMode == GameModes.Arena)
                {
                    var levels = ProfileManager.Instance.Profile.GetLevelsByItem(levelStatistic);
                    for (int i = 0; i < levels.Count; i++)
                    {
                        Debug.Log("Reset deck of level: " + levels[i]);
                        ProfileManager.Instance.ResetArenaDeck(levels[i]);
                    }
                }
                ProfileManager.Instance.Profile.RemoveEventLevelBuff(levelStatistic);
            }
        }
    }

    void OnDestroy()
    {
        // Each handler is removed only if its manager still exists. After the early return in
        // Awake, there is nothing to remove.
        if (WavesManager.Exists)
            WavesManager.Instance.onWaveKilled -= WavesManager_WaveKilled;
        if (GameManager.Exists)
            GameManager.Instance.onStateChanged -= GameManager_StateChanged;
    }
}
