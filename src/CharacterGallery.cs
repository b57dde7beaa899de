/*
 * Character version of Gallery that pages through every entry in the index, not just the unlocked
 * ones, and wraps at both ends. An entry's file name may hold several aliases separated by '@'; it
 * counts as unlocked when any alias is in the player's unlocked items. Unlocked entries show their
 * sprite, localised name and a description text asset; locked ones show a black silhouette,
 * "LOCKED" and a hint.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CharacterGallery : Gallery
{
    [SerializeField]
    private Material silhouetteMaterial;

    public override void Next()
    {
        m_current++;
        // Here m_current indexes the whole name list, so there is no placeholder page; for
        // example, with 5 names, Next from 4 goes to 0.
        if (m_current >= m_imageNames.Count)
        {
            m_current = 0;
        }
        Set();
    }

    public override void Previous()
    {
        m_current--;
        if (m_current < 0)
        {
            m_current = m_imageNames.Count - 1;
        }
        Set();
    }

    /// <summary>
    /// indexOffset is not used; the entry always comes from m_current.
    /// </summary>
    protected override void Set(Image image, int indexOffset)
    {
        Stopwatch watch = new Stopwatch();
        watch.Start();
        
        
        Sprite[] sprites = null;
        string imageName = null;
        string spriteFileName = m_imageNames.GetFileName(m_current);
        sprites = GetSprite(spriteFileName);
        imageName = m_imageNames.GetLocalisedName(spriteFileName);
        
        // For file "a@b" with localised "A@B" and "b" unlocked, the loop picks index 1, so the
        // name shown is "B" and the description loaded is "b".
        var names = spriteFileName.Split('@');
        string descriptionName = null;

        var fullImageNames = imageName.Split('@');

        for (int i = 0; i < names.Length; i++)
        {
            if (items.Contains(names[i]))
            {
                imageName = fullImageNames[i];
                descriptionName = names[i];
            }
        }

        if (imageName == null)
        {
            imageName = names[0];
            descriptionName = names[0];
        }
            
        
        if (image)
        {
            // The same check as the loop above, so the name and description picked there are only
            // shown when this is true.
            bool hasUnlocked = GetHasPlayerUnlockedCharacter(spriteFileName);
            
            image.sprite = sprites[0];
            if (hasUnlocked)
            {
                image.material = null;
                image.color = Color.white;
            }
            else
            {
                // The material and the black tint together hide the character's details.
                image.material = silhouetteMaterial;
                image.color = Color.black;
            }

            if (hasUnlocked)
            {
                m_name.SetText(imageName);
            }
            else
            {
                m_name.SetText("LOCKED");
            }
            
            if (hasUnlocked)
            {
                // The description asset is found by the matched alias, not by the full '@' file
                // name.
                string resourcesPath = m_resourceFolder + descriptionName;
                TextAsset txtAsset = Resources.Load<TextAsset>(resourcesPath);
                m_description.SetText(txtAsset.text);
            }
            else
            {
                m_description.SetText("Read further to unlock.");
            }
        }

        watch.Stop();
        // Milliseconds are divided by 1000, so the log shows seconds.
        Debug.Log("Gallery Set Time: " + (watch.ElapsedMilliseconds / 1000f));
    }

    private bool GetHasPlayerUnlockedCharacter(string spriteName)
    {
        // Returns on the first alias found in items, so one unlocked alias is enough.
        var names = spriteName.Split('@').ToList();
        foreach (var name in names)
        {
            if (items.ToList().Contains(name))
            {
                return true;
            }
        }

        return false;
    }
}
