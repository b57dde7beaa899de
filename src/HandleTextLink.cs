/*
 * Handles clicks on links inside a paragraph's text, expecting a link string of the form
 * type=data. Glossary links open a popup copy of the term's panel under this paragraph, replacing
 * any earlier popup. URL links open a browser address built from the data, and all links are
 * ignored while the holder shows an expanded image.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(ParagraphPanel))]
public class HandleTextLink : MonoBehaviour
{
    [SerializeField] ParagraphPanel _paragraphPanel;
    private TextPanel popUpTermPanel;
    internal static string Term_String = null;

    private void Awake() {
        _paragraphPanel = GetComponent<ParagraphPanel>();
    }

    public void HandleLink(string termString) {            
        // don't respond when an expanded image is shown
        if (((ScrollableParagraphHolder)_paragraphPanel.Holder).currentExpansion != null) {
            return;
        }

        // Exactly one '=' is required; data containing '=' yields three parts and throws.
        string[] terms = termString.Split('=');
        if (terms.Length != 2) {
            throw new System.InvalidOperationException("Text Link Format Incorrect: " + termString);
        }

        try {
            // Parsing is case-insensitive, so glossary=term and GLOSSARY=term both map to
            // Glossary; an unknown type name makes Enum.Parse throw ArgumentException, which is
            // rethrown below with the type name.
            LinkType type = (LinkType) System.Enum.Parse (typeof(LinkType), terms[0], true);
            string dataString = terms[1];
    
            switch (type) {
                case LinkType.Glossary:
                    OpenGlossaryPanelForTerm(dataString);
                    break;
                case LinkType.URL:
                    string prefix = "http://";
                    Application.OpenURL(prefix + dataString);
                    break;
            }

        } catch (System.ArgumentException) {
            throw new System.ArgumentException("Text Link Type Not Defined: " + terms[0]);
        }            
    }
        
    private void OpenGlossaryPanelForTerm(string dataString) {
        TextPanel glossaryTextPanel = GlossaryManager.Instance.GetPanelForTerm(dataString);
        if (popUpTermPanel) 
            Destroy(popUpTermPanel.gameObject);
        popUpTermPanel = GameObject.Instantiate(glossaryTextPanel, transform);
        // Registering the popup lets the paragraph's font size and font updates reach it.
        _paragraphPanel._glossaryTextPanel = popUpTermPanel;

        // Share text panel with text panel (so that fullscreen images can close)
        popUpTermPanel.ParagraphPanel = _paragraphPanel;

        popUpTermPanel.EnableBorder();
    }

    enum LinkType {
        Glossary,
        URL
    }
}
