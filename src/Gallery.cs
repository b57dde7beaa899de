/*
 * Pages through images loaded from a Resources folder. Awake creates ImageNames, and Start then
 * reads the player's unlocked names (items) from a comma-separated PlayerPrefs string and every
 * line of the folder's "index" text asset before Set shows the entry at m_current. Next and
 * Previous step over the unlocked items, passing through an extra "read further" page at index
 * items.Length while some entries are still locked. Sprites come through GetSprite, which keeps a
 * bounded queue of loaded sprite arrays with the most recently used at the back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class Gallery : MonoBehaviour
{
    public string m_resourceFolder;
    public string m_userPreferenceField;

    public TextMeshProUGUI m_name;
    public TextMeshProUGUI m_description;

    public Image m_portrait;
    public Image m_leftPortrait;
    public Image m_rightPortrait;
    public FullImage m_fullScreenImage;
    public TextMeshProUGUI m_readFurtherText;
    public Sprite[] m_readFurtherImage = new Sprite[2];

    [System.Serializable]
    internal class ImageNames
    {
        private string m_resourceFolder;

        [SerializeField]
        private List<string> _fileNamesList = new List<string>();

        [SerializeField]
        private List<string> _localisedNamesList = new List<string>();

        /// <summary>
        /// The folder is kept so AddFromDialogue can read the index again.
        /// </summary>
        internal ImageNames(string resourceFolder)
        {
            m_resourceFolder = resourceFolder;
        }

        
        public int Count
        {
            get
            {
                return _fileNamesList.Count;
            }
        }

        internal string GetLocalisedName(string key)
        {
            Debug.Log("Key: " + key);
            Debug.Log("File Name List: " + string.Join(",", _fileNamesList.ToArray()));
            // An unknown key gives -1, and the list indexer then throws
            // ArgumentOutOfRangeException.
            int index = _fileNamesList.IndexOf(key);
            return GetLocalisedName(index);
        }
        
        internal string GetLocalisedName(int index)
        {
            var nameString = _localisedNamesList[index];
            // An empty or null localised name falls back to the file name.
            if (!string.IsNullOrEmpty(nameString))
            {
                return nameString;
            }
            return _fileNamesList[index];
        }

        /// <summary>
        /// Reads the whole index and adds every line whose first field equals nameString; Add skips
        /// names already present.
        /// </summary>
        internal void AddFromDialogue(string nameString)
        {
            string indexPath = m_resourceFolder + "index";
            Debug.Log("Index Path: " + indexPath);
            
            TextAsset indexTextAsset = Resources.Load<TextAsset>(indexPath);
            using (StringReader reader = new StringReader(indexTextAsset.text))
            {
                string lineString = null;
                while ((lineString = reader.ReadLine()) != null)
                {
                    string[] lineStringSplit = lineString.Split(';');
                    if (lineStringSplit[0] == nameString)
                    {
                        Add(lineString);
                    }
                }
            }
        }

        internal string GetFileName(string key)
        {
            return GetFileName(_fileNamesList.IndexOf(key));
        }
        
        internal string GetFileName(int index)
        {
            return _fileNamesList[index];
        }

        internal void Add(string _imageNameLine)
        {
            Debug.Log("Added Image Name: " + _imageNameLine);
            var splitString = _imageNameLine.Split(';');
            
            // A duplicate file name is skipped, so the first localised name for it wins.
            if (!_fileNamesList.Contains(splitString[0]))
            {
                string fileName = splitString[0];
                string localisedName = null;
                // A line with one field, or with more than two, gets a null localised name and
                // shows its file name.
                if (splitString.Length == 2)
                {
                    localisedName = splitString[1];
                }
                
                _fileNamesList.Add(fileName);
                _localisedNamesList.Add(localisedName);
            }
            
            Debug.Log("File Names List After: " + _fileNamesList);
        }

        /// <summary>
        /// Puts unlocked entries first, in the order of items, and the rest after them in their
        /// original order. For names ["x@y", "z"] and items ["z", "y"], item z matches "z" and item
        /// y matches alias y of "x@y", giving ["z", "x@y"]. The lists are then rebuilt from the
        /// index.
        /// </summary>
        internal void SortNames(string[] items)
        {
            List<string> newList = new List<string>();
            foreach (var item in items)
            {
                bool found = false;
                foreach (var fileNameValue in _fileNamesList)
                {
                    // Each file name is placed at most once, even if several of its aliases are
                    // unlocked.
                    if (!newList.Contains(fileNameValue))
                    {
                        var names = fileNameValue.Split('@');
                        foreach (var name in names)
                        {
                            if (name == item)
                            {
                                newList.Add(fileNameValue);
                                found = true;
                                break;
                            }
                        }
                    }

                    if (found)
                    {
                        break;
                    }
                }
            }

            foreach (var fileNameValue in _fileNamesList)
            {
                if (!newList.Contains(fileNameValue))
                {
                    newList.Add(fileNameValue);
                }
            }
            
            
            // Clearing also drops the localised names, so each entry is added again from the index
            // lines to restore them.
            Clear();
            foreach (var fileNameValue in newList)
            {
                AddFromDialogue(fileNameValue);
            }
        }
    
        internal void Clear()
        {
            _fileNamesList.Clear();
            _localisedNamesList.Clear();
        }
        
    }
    /// <summary>
    /// Created in Awake with m_resourceFolder, so Start must not run before Awake.
    /// </summary>
    internal ImageNames m_imageNames;

    /// <summary>
    /// An index into items, or items.Length for the "read further" page; CharacterGallery uses it
    /// as an index into all names.
    /// </summary>
    protected int m_current;
    protected string names;
    /// <summary>
    /// Unlocked names from PlayerPrefs, filled in LoadSpritesAndDescriptions.
    /// </summary>
    protected string[] items;

    /// <summary>
    /// A copy of the pool's contents, rebuilt every frame in Update; GetSprite never reads it.
    /// </summary>
    public List<Sprite[]> m_spritePoolList = new List<Sprite[]>();
    /// <summary>
    /// Oldest at the front; hits and new loads go to the back.
    /// </summary>
    private Queue<Sprite[]> m_spritePool = new Queue<Sprite[]>();

    [SerializeField]
    private int m_spritePoolMaxEntries = 100;

    protected List<TextAsset> m_descriptions = new List<TextAsset>();

    /* CALLED BY UNITY BEFORE START
    */
    private void Awake()
    {
        m_imageNames = new ImageNames(m_resourceFolder);
    }

    private void Update()
    {
        m_spritePoolList = new List<Sprite[]>(m_spritePool.ToArray());
    }

    /// <summary>
    /// A cached array is a hit only when its first sprite's name equals spriteName. A hit moves to
    /// the back of the queue. A miss loads every sprite at folder plus name and queues it, and once
    /// the count passes the maximum the front array is dropped; with the default 100, the 101st
    /// entry evicts the least recently used one.
    /// </summary>
    public Sprite[] GetSprite(string spriteName)
    {
        Sprite[] ret = null;
        foreach (Sprite[] sprite in m_spritePool)
        {
            // Empty arrays never match, so a missing resource is loaded and warned about again on
            // each request.
            if (sprite.Length > 0 && sprite[0].name == spriteName)
            {
                ret = sprite;
                break;
            }
        }

        if (ret != null)
        {
            // Rebuilding the queue without ret and then adding it again moves it to the most
            // recently used end.
            m_spritePool = new Queue<Sprite[]>(m_spritePool.Where(pooled => pooled != ret));
            m_spritePool.Enqueue(ret);
        }
        else
        {
            string resourcesPath = m_resourceFolder + spriteName;
            
            ret = Resources.LoadAll<Sprite>(resourcesPath);
            
            if (ret != null)
            {
                // Warn Developer
                if (ret.Length == 0)
                {
                    Debug.LogWarning("Can't Find Gallery Sprites At Path: " + resourcesPath);
                }

                // Empty results are queued too and count toward the maximum.
                m_spritePool.Enqueue(ret);

                if (m_spritePool.Count > m_spritePoolMaxEntries)
                {
                    m_spritePool.Dequeue();
                }
            }
        }

        return ret;
    }

    /* CALLED BY UNITY BEFORE THE FIRST FRAME
    */
    void Start()
    {
        Stopwatch watch = new Stopwatch();
        watch.Start();

        
        Stopwatch watchSpritesAndDescriptions = new Stopwatch();
        watchSpritesAndDescriptions.Start();

        // Always starts on the first unlocked item.
        m_current = 0;
        
        LoadSpritesAndDescriptions();
        
        watchSpritesAndDescriptions.Stop();
        Debug.Log("Gallery Sprite Resource Load Time: " + (watchSpritesAndDescriptions.ElapsedMilliseconds / 1000f));
        
        Stopwatch watchDescriptionsText = new Stopwatch();
        watchDescriptionsText.Start();

        
        
        watchDescriptionsText.Stop();
        Debug.Log("Gallery Text Resource Load Time: " + (watchDescriptionsText.ElapsedMilliseconds / 1000f));

        // Runs only after the names are loaded, because it reads items and m_imageNames.
        Set();



        watch.Stop();
        Debug.Log("Gallery Total Resource Load Time: " + (watch.ElapsedMilliseconds / 1000f));
    }

    private void LoadSpritesAndDescriptions()
    {
        // Trim then RemoveEmptyEntries turn "a,,b " into ["a", "b"], and a missing preference into
        // an empty array.
        names = PlayerPrefs.GetString(m_userPreferenceField).Trim();

        items = names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        string resourcesPath = m_resourceFolder + "index";

        TextAsset txtAsset = Resources.Load<TextAsset>(resourcesPath);
        StringReader reader = new StringReader(txtAsset.text);
        string line = null;
        
        // Cleared first, so loading again does not keep old entries.
        m_imageNames.Clear();
        while ((line = reader.ReadLine()) != null)
        {
            m_imageNames.Add(line);
        }

        // Only the character gallery reorders the names so that unlocked entries come first.
        if (this is CharacterGallery)
        {
            m_imageNames.SortNames(items);
        }
    }

    protected void Set()
    {
        Set(m_portrait, 0);
    }

    protected virtual void Set(Image image, int indexOffset)
    {
        Stopwatch watch = new Stopwatch();
        watch.Start();
        
        
        Sprite[] sprites = null;

        string imageName;
        // The placeholder page needs both the index at items.Length and an assigned first
        // placeholder sprite.
        if (m_current == items.Length && m_readFurtherImage[0] != null)
        {
            // The placeholder page cannot be opened full screen.
            m_fullScreenImage._canBeOpened = false;
            
            sprites = m_readFurtherImage;

            m_readFurtherText.gameObject.SetActive(true);

            imageName = string.Empty;
        }
        else
        {
            m_fullScreenImage._canBeOpened = true;
            
            string imageString = items[m_current];
            sprites = GetSprite(imageString);
            
            if (m_readFurtherText)
            {
                m_readFurtherText.gameObject.SetActive(false);
            }

            imageName = m_imageNames.GetLocalisedName(imageString);
        }
        

        if (image)
        {
            image.sprite = sprites[0];

            if (m_fullScreenImage)
            {
                m_fullScreenImage.fullScreenImage.sprite = image.sprite;
                // Each sprite resource needs at least two sprites, the second shown at the bottom
                // of the full-screen view.
                m_fullScreenImage.fullScreenBottomImage.sprite = sprites[1];
            }

            m_name.SetText(imageName);
            
            // With 10 entries and 7 unlocked, the placeholder page at index 7 reads "3 Remaining".
            if (m_current == items.Length)
            {
                m_description.SetText(string.Format("<align=center>{0} Remaining", m_imageNames.Count - m_current));
            }
            else
            {
                // The counter uses the total entry count, so the first of 7 unlocked out of 10
                // reads "1/10".
                m_description.SetText(string.Format("{0}/{1}", m_current + 1, m_imageNames.Count));
            }
        }

        watch.Stop();
        Debug.Log("Gallery Set Time: " + (watch.ElapsedMilliseconds / 1000f));
    }

    public virtual void Next()
    {
        // For 3 unlocked of 5 with a placeholder sprite, Next goes 0 to 1 to 2 to 3 (placeholder)
        // and back to 0.
        if (m_current < items.Length - 1)
        {
            m_current++;
        }
        else if (m_current == items.Length - 1)
        {
            // The placeholder page is only visited while something is still locked and a
            // placeholder sprite is assigned; otherwise this wraps straight to 0.
            if (items.Length == m_imageNames.Count || m_readFurtherImage[0] == null)
            {
                m_current = 0;
            }
            else
            {
                m_current++;
            }
        }
        else if (m_current == items.Length)
        {
            m_current = 0;
        }

        Set();
    }

    public virtual void Previous()
    {
        // Previous from the placeholder page (index items.Length) steps back to the last item.
        if (m_current > 0)
        {
            m_current--;
        }
        else if (m_current == 0)
        {
            // Going back from the first item lands on the placeholder unless everything is
            // unlocked or no placeholder sprite is assigned.
            if (items.Length == m_imageNames.Count || m_readFurtherImage[0] == null)
            {
                m_current = items.Length - 1;
            }
            else
            {
                m_current = items.Length;
            }
        }

        Set();
    }
}
