/*
 * Drives a WavesTimeLine with 25 generated wave states and a play clock that the Inspector
 * controls. Start builds the states and passes GetPlayTime in as the timeline's clock. Update
 * copies isPlay into WavesShown. While playing, Update also advances the clock and blinks each
 * wave once its spawn time is reached.
 */
using UnityEngine;

public class TestWavesTimeLine : MonoBehaviour {
    public WavesTimeLine waveTimeLine;
    public UIButtonController nextWaveButton;
    public float playTime;
    public bool? _prevIsPlay;
    public bool isPlay;

    private com.fenbenix.td.entities.enemies.WaveState[] _waveStates;

    void Start()
    {
        _waveStates = new com.fenbenix.td.entities.enemies.WaveState[25];
        for (int i = 0; i < _waveStates.Length; i++)
        {
            _waveStates[i] = new com.fenbenix.td.entities.enemies.WaveState(new com.fenbenix.td.entities.enemies.Wave(), new com.fenbenix.td.entities.enemies.WaySL());
            _waveStates[i].key = "Way_" + i;
            // Spawn times run 5, 20, 35 and so on, up to 365 for i = 24.
            _waveStates[i].playTimeWhenSpawn = 15 * i + 5;
            _waveStates[i].Wave.icon = "Medium";
        }
        waveTimeLine.WaveStates = _waveStates;
        waveTimeLine.SetGetPlayTimeFunc(GetPlayTime);
    }

    private float GetPlayTime()
    {
        return playTime;
    }

    void Update()
    {
        // _prevIsPlay starts null, so the first frame always pushes isPlay to the timeline; after
        // that, WavesShown is set only when isPlay changes.
        if (_prevIsPlay != isPlay || _prevIsPlay == null)
        {
            _prevIsPlay = isPlay; 
            waveTimeLine.WavesShown = isPlay;
        }

        if (isPlay)
        {
            playTime += Time.deltaTime;

            foreach (com.fenbenix.td.entities.enemies.WaveState ws in _waveStates)
            {
                if (ws.isRunning == false && ws.playTimeWhenSpawn <= playTime)
                {
                    waveTimeLine.BlinkIcon(ws);
                    // Marking the state as running means each wave blinks at most once.
                    ws.isRunning = true;
                }
            }
        }
    }
}
