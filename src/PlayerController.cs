/*
 * Controls the runner while the menu canvas is hidden. A click or Space jumps, but only after
 * landing on a Level-tagged collider. Falling more than 4.4 behind the start x, or pressing
 * Escape, ends the run and shows the canvas, while a smaller lag pushes the player forward again.
 * Power-up triggers add points through LevelController.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [System.Serializable]
    public class PlayerSettings
    {
        public float JumpSpeed;
        public float RecoverSpeed;
    }

    [SerializeField]
    Canvas m_Canvas;

    public PlayerSettings Settings;

    Animator m_Animator;
    Rigidbody2D m_Rigidbody;

    Vector2 m_InitialPosition;

    /// <summary>
    /// Starts as true, so no jump is possible until the first landing.
    /// </summary>
    bool m_Jumping = true;

    void Awake()
    {
        m_Animator = GetComponent<Animator>();
        m_Rigidbody = GetComponent<Rigidbody2D>();

        m_InitialPosition = transform.position;

        m_Canvas.gameObject.SetActive(true);
    }

    void Update()
    {
        // The canvas serves as the menu, so input and run checks pause while it is shown.
        if (m_Canvas.isActiveAndEnabled) return;

        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Space))
        {
            if (!m_Jumping)
            {
                m_Animator.SetTrigger("Jump");

                m_Jumping = true;
                m_Rigidbody.velocity = new Vector2(0, Settings.JumpSpeed);
            }
        }

        if (transform.position.x < m_InitialPosition.x - 4.4 || Input.GetKeyDown(KeyCode.Escape))
        {
            m_Canvas.gameObject.SetActive(true);
            LevelController.Instance.StopRun();
            m_Animator.SetTrigger("StopGame");
        }
        else if (transform.position.x < m_InitialPosition.x)
        {
            // Only the x velocity is set, so the current fall or jump is kept.
            m_Rigidbody.velocity = new Vector2(Settings.RecoverSpeed, m_Rigidbody.velocity.y);
        }
    }

    public void ResetPlayer()
    {
        gameObject.transform.position = m_InitialPosition;
        m_Animator.SetTrigger("StartGame");
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Level"))
        {
            m_Jumping = false;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("PowerUp"))
        {
            Debug.Log("PowerUp collected");
            LevelController.Instance.CollectPowerUp();
            Destroy(collision.gameObject);
        }
    }
}
