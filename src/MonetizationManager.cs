/*
 * Hosts the SupersonicManager as a MonoBehaviour-style mediator and exposes it through a static
 * Instance. Awake publishes Instance and OnDestroy clears it. Start creates the manager and calls
 * Init. If Inited is still false afterwards, Update retries periodically.
 */
using UnityEngine;
using PWD;

public class MonetizationManager : BaseMediator
{
    /// <summary>
    /// Seconds of accumulated frame time between retries while the manager is not yet initialised.
    /// </summary>
    private const float REINIT_INTERVAL = 20.0f;
    private float _timeToReinit = 0.0f;

    public MonetizationManager()
    {
    }

    public static MonetizationManager Instance
    {
        get; private set;
    }

    public SupersonicManager SupersonicManager { get; private set; }
          
    public override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        SupersonicManager = new SupersonicManager();
        SupersonicManager.Init();
    }

    public override void Update()
    {
        // Runs only while the manager exists and is not initialised, so it stops once Inited turns
        // true. The check comes before the time is added, so the retry fires on the first frame
        // after more than 20 s has built up. The counter then restarts from that frame's delta
        // time.
        if (SupersonicManager != null && !SupersonicManager.Inited)
        {
            if (REINIT_INTERVAL < _timeToReinit)
            {
                SupersonicManager.TryReinit();
                _timeToReinit = 0.0f;
            }
            _timeToReinit += Time.deltaTime;
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
