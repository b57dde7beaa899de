/*
 * Indexes every sprite under the Resources folder DialoguePortraits once, keyed by sprite name,
 * then fills a paragraph panel's left or right portrait with the image whose name lists the
 * speaking character. Load must run before Set; until then Set returns null. Portrait names can
 * hold several characters separated by '@', and the localised string from Gallery.ImageNames is
 * split the same way, so the speaker's position in one selects the display name in the other.
 * lastTextPortraitName carries over between calls so a panel is only activated when the speaker
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Portraits : MonoBehaviour
{
    private Dictionary<string, Sprite> m_files = new Dictionary<string, Sprite>();
    private bool m_initialised = false;

    [SerializeField] public string PriorityCharacterName;

    public static Portraits Instance;

    private string m_directory = string.Empty;

    internal Gallery.ImageNames m_imageNames;

    internal string lastTextPortraitName;

    private void Awake()
    {
        // m_directory is still empty at this point because only Load assigns it.
        m_imageNames = new Gallery.ImageNames(m_directory);
    }

    public bool Load(string _directory)
    {
        // Repeat calls return at once, so sprites are indexed only once.
        if (m_initialised)
        {
            return true;
        }

        Instance = this;

        //=========================
        // CLEAN OUT ENTRIES
        //=========================
        lastTextPortraitName = null;
        PriorityCharacterName = string.Empty;

        //=========================
        // INDEX FILES
        //=========================
        m_directory = "DialoguePortraits/";

        Sprite[] sprites = Resources.LoadAll<Sprite>(m_directory);

        foreach (Sprite sprite in sprites)
        {
            // Dictionary.Add throws on a repeated key, so two sprites with the same name would
            // stop indexing.
            m_files.Add(sprite.name, sprite);
        }

        //=========================
        // DONE
        //=========================
        m_initialised = true;
        return true;
    }

    public string Set(ParagraphPanel _panel, string speakingCharacterName)
    {
        if (m_imageNames == null)
        {
            m_imageNames = new Gallery.ImageNames(m_directory);
        }
        if (m_initialised)
        {
            string formatted = null;
            // Takes the first stored name, in dictionary enumeration order, that contains the
            // speaker; e.g. for "A@B" and speaker "B", whichCharacterMatched is 1, and a localised
            // string "X@Y" yields "Y".
            foreach (string storedPortraitName in m_files.Keys)
            {
                //an image can have multiple characters in it, @ is the delimiter
                string[] characterNamesInPortraitArray = storedPortraitName.Split('@');
                int whichCharacterMatched = 0;
                for (int i = 0; i < characterNamesInPortraitArray.Length; i++)
                {
                    string imageCharacterName = characterNamesInPortraitArray[i];
                    if (imageCharacterName == speakingCharacterName)
                    {
                        m_imageNames.AddFromDialogue(storedPortraitName);
                        PortraitPanel portraitPanel;  
                        // Only the name matching StoryExtensions.Character_On_Left, ignoring case,
                        // uses the left panel; every other speaker goes right.
                        if (speakingCharacterName.ToLower() == StoryExtensions.Character_On_Left.ToLower())
                        {
                            portraitPanel = _panel._leftPortraitPanel;
                            if (speakingCharacterName != lastTextPortraitName)
                            {
                                _panel._leftPortraitPanel.gameObject.SetActive(true);
                            }
                        }
                        else
                        {
                            portraitPanel = _panel._rightPortraitPanel;
                            if (speakingCharacterName != lastTextPortraitName)
                            {
                                _panel._rightPortraitPanel.gameObject.SetActive(true);
                            }
                        }
                        string localisedCharacterNames = m_imageNames.GetLocalisedName(storedPortraitName);
                        string[] localisedCharacterNamesArray = localisedCharacterNames.Split('@');
                        // Relies on the localised string having at least as many '@'-separated
                        // parts as the stored name.
                        formatted = localisedCharacterNamesArray[whichCharacterMatched].ToUpper();
                        portraitPanel._nameText.SetText(formatted);
                        portraitPanel._nameText.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                        // Narrows the paragraph text to 70% of its current width, e.g. 1000
                        // becomes 700.
                        _panel._paragraphTextTransform.sizeDelta = new Vector2(_panel._paragraphTextTransform.sizeDelta.x * 0.7f, _panel._paragraphTextTransform.sizeDelta.y); // shrink text x
                        string fullPath = (m_directory + storedPortraitName).Normalize();
                        portraitPanel._spritePath = fullPath;
                        portraitPanel._portraitImage.sprite = Resources.Load<Sprite>(portraitPanel._spritePath);

                        lastTextPortraitName = speakingCharacterName;

                        break;
                    }
                    whichCharacterMatched++;
                }
                // A non-null result means a match was found, so the outer loop stops too; null is
                // returned when no stored name lists the speaker.
                if (formatted != null)
                {
                    break;
                }
            }

            return formatted;
        }

        return null;
    }

    public bool Initialised()
    {
        return m_initialised;
    }
}
