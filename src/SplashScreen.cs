using UnityEngine;

public class SplashScreen : MonoBehaviour
{
    [SerializeField] private Sprite[] m_logos;
    [SerializeField] private float m_logoDisplayTime;
    [SerializeField] private string m_nextScene;

    private float m_timer;
    /// <summary>
    /// Any value that is not 0 makes the first frame assign logo 0.
    /// </summary>
    private int m_currentImage = 7;

    // Use this for initialization
    void Start()
    {
        m_timer = 0;
    }

    // Update is called once per frame
    void Update()
    {
        m_timer += Time.deltaTime;

        // Each logo is shown for m_logoDisplayTime seconds; with a time of 2, t=5 selects logo 2.
        int currentLogo = (int)(m_timer / m_logoDisplayTime);
        if (currentLogo < m_logos.Length)
        {
            if (currentLogo != m_currentImage)
            {
                UnityEngine.UI.Image image = this.GetComponent<UnityEngine.UI.Image>();
                image.sprite = m_logos[currentLogo];

                m_currentImage = currentLogo;
            }
        }
        else
        {
            // stop displaying images and move to next area of game
            SceneTracker.ChangeScene(m_nextScene);
        }
    }
}
