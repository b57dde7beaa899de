/*
 * Base for components that keep an ordered list of paragraph panels on a RectTransform and re-run
 * the subclass's FitParagraphs layout every LateUpdate; subclasses supply how panels are added and
 * positioned.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public abstract class ParagraphHolder : MonoBehaviour
{
    [SerializeField] internal StoryScreen _storyScreen;
    [SerializeField] protected float yOverlap = 0f;

    public List<ParagraphPanel> paragraphList = new List<ParagraphPanel>();
    internal  RectTransform rectTransform;


    /// <summary>
    /// Subclasses overriding Awake must call this, or rectTransform stays null.
    /// </summary>
    public virtual void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public virtual void Start()
    {
    }

    protected virtual void LateUpdate()
    {
        FitParagraphs();
    }

    internal void SetFont()
    {
        foreach (ParagraphPanel paragraph in paragraphList)
        {
            paragraph.SetFontSize();
            paragraph.SetAccessibilityFont();
        }        
    }

    internal abstract ParagraphPanel AddParagraph();
    internal abstract void FitParagraphs();
}
