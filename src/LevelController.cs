/*
 * Runs each game. StartRun clears old sections, spawns the first one and starts a coroutine that
 * raises speed and point rate every minute. Update then slides every child of the level parent to
 * the left and adds points. Sections, the player and the menu reach this controller through the
 * static Instance. StopRun shows the final score and saves it when it beats the stored highscore.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LevelController : MonoBehaviour
{
    [System.Serializable]
    public class LevelSettings
    {
        public float InitialSpeed;
        public float SpeedGainPerMinute;
        public int MaxSpeedGains;

        public int MaxPowerUpsPerSection;

        public float PrefabSize;

        public float InitialPointPerSecond;
        public float PointGainPerMinute;
    }

    /// <summary>
    /// PlayerPrefs key for the saved highscore. The spelling must stay as it is, or scores saved
    /// earlier will no longer be found.
    /// </summary>
    static readonly string HIGHSCORE = "Heighscore";

    static LevelController instance;
    public static LevelController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<LevelController>();
                if (instance == null)
                {
                    GameObject obj = new GameObject("Level Controller");
                    instance = obj.AddComponent<LevelController>();
                    DontDestroyOnLoad(obj);
                }
            }
            return instance;
        }
    }

    [Header("Prefabs")]
    [SerializeField]
    LevelPrefab[] m_LevelPrefabs;

    [SerializeField]
    GameObject[] m_PowerUpPrefabs;

    [Header("Scene Objects")]
    [SerializeField]
    Transform m_LevelPrefabSpawnPoint;

    [SerializeField]
    Transform m_LevelObjectParent;

    [SerializeField]
    BackgroundScroller m_BackgroundScroller;

    [Header("Canvas Objects")]
    [SerializeField]
    TextMeshProUGUI m_PointDisplayIngame;

    [SerializeField]
    TextMeshProUGUI m_PointDisplayMenu;

    [SerializeField]
    TextMeshProUGUI m_HighscoreDisplay;

    [Header("Settings")]
    [SerializeField]
    LevelSettings m_LevelSettings;

    LevelPrefab m_LastPrefab;

    float m_CurrentSpeed;

    float m_CurrentPointsSecond;
    float m_Points;

    bool m_Running = false;

    /// <summary>
    /// Keeps the first controller across scene loads and destroys any later duplicate, so Instance
    /// always refers to a single object.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        m_HighscoreDisplay.text = "Highscore: " + PlayerPrefs.GetInt(HIGHSCORE, 0).ToString();
    }

    // Update is called once per frame
    void Update()
    {
        if (!m_Running) return;

        foreach (Transform transform in m_LevelObjectParent)
        {
            transform.Translate(m_CurrentSpeed * Time.deltaTime * Vector3.left);
        }

        // Points grow with time. At 10 points per second, a frame of 0.02 seconds adds 0.2.
        m_Points += m_CurrentPointsSecond * Time.deltaTime;
        m_PointDisplayIngame.text = Mathf.RoundToInt(m_Points).ToString();
    }

    public void ResetLevelController()
    {
        // Stops the IncreaseSpeed coroutine of an earlier run so that its speed gains do not carry
        // into the new one.
        StopAllCoroutines();

        m_CurrentSpeed = m_LevelSettings.InitialSpeed;

        m_CurrentPointsSecond = m_LevelSettings.InitialPointPerSecond;
        m_Points = 0;

        // DestroyImmediate removes the child at once, so childCount falls and the loop ends. A
        // deferred Destroy would leave the count unchanged and the loop would never finish.
        while (m_LevelObjectParent.childCount > 0)
        {
            DestroyImmediate(m_LevelObjectParent.GetChild(0).gameObject);
        }
    }

    public void StartRun()
    {
        ResetLevelController();
        StartCoroutine(IncreaseSpeed());
        SpawnLevelPrefab();

        m_Running = true;

        m_BackgroundScroller.ResetAndStartBackgroundScroll();
    }

    public void StopRun()
    {
        // Returns on repeated calls, so a stopped run is not scored or saved twice.
        if (!m_Running) return;

        m_Running = false;
        int _finalPoints = Mathf.RoundToInt(m_Points);
        m_PointDisplayMenu.text = "Punkte: " + _finalPoints.ToString();

        StopAllCoroutines();

        m_BackgroundScroller.StopBackgroundScroll();

        if (_finalPoints > PlayerPrefs.GetInt(HIGHSCORE, 0))
        {
            m_HighscoreDisplay.text = "Highscore: " + _finalPoints.ToString();
            PlayerPrefs.SetInt(HIGHSCORE, _finalPoints);
        }
    }

    public void SpawnLevelPrefab()
    {
        LevelPrefab _newPrefab;

        // Keeps drawing at random while a previous section is set and the drawn section is not
        // compatible with that section's ID.
        do
        {
            _newPrefab = m_LevelPrefabs[Random.Range(0, m_LevelPrefabs.Length)];
        }
        while (m_LastPrefab != null && !_newPrefab.IsCompatible(m_LastPrefab.ID));

        _newPrefab = Instantiate(_newPrefab, m_LevelObjectParent);
        m_LastPrefab = _newPrefab;
        _newPrefab.transform.position = m_LevelPrefabSpawnPoint.position;

        // The integer upper bound is exclusive, so with MaxPowerUpsPerSection 2 a section gets 0,
        // 1 or 2 power-ups. Each one takes a distinct spawn point.
        int _powerUps = Random.Range(0, m_LevelSettings.MaxPowerUpsPerSection + 1);
        for (int i = 0; i < _powerUps; i++)
        {
            _newPrefab.SpawnPowerUp(m_PowerUpPrefabs[Random.Range(0, m_PowerUpPrefabs.Length)]);
        }
    }

    public void CollectPowerUp()
    {
        // A power-up is worth one second of the current point rate, so its value rises with each
        // per-minute gain.
        m_Points += m_CurrentPointsSecond;
        m_PointDisplayIngame.text = Mathf.RoundToInt(m_Points).ToString();
    }

    IEnumerator IncreaseSpeed()
    {
        // Stops after MaxSpeedGains increases. With InitialSpeed 5, a gain of 1 and three gains,
        // the speed reaches 8 after three minutes.
        for (int i = 0; i < m_LevelSettings.MaxSpeedGains; i++)
        {
            yield return new WaitForSeconds(60);
            m_CurrentSpeed += m_LevelSettings.SpeedGainPerMinute;
            m_CurrentPointsSecond += m_LevelSettings.PointGainPerMinute;
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
