using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Fills the glossary: one text panel per "Term;Definition" line of the text asset.
/// </summary>
public class TextLoader : MonoBehaviour
{
    [SerializeField]
    private TextAsset _textAsset;

    [SerializeField]
    private TextPanel _textPanelTemplate;

    [SerializeField]
    private Transform _content;

    internal Dictionary<string, TextPanel> _termTextPanelMap = new Dictionary<string, TextPanel>();

    private void Awake()
    {
        using (StringReader reader = new StringReader(_textAsset.text))
        {
            string line = null;
            while ((line = reader.ReadLine()) != null)
            {
                string[] termAndDefinition = line.Split(new[] { ';' }, 2);
                if (termAndDefinition.Length < 2)
                {
                    continue;
                }

                string term = termAndDefinition[0].Trim();
                TextPanel panel = Instantiate(_textPanelTemplate, _content);
                panel.name = term;
                panel._text.text = string.Format("<b>{0}</b>\n{1}", term, termAndDefinition[1].Trim());
                panel.gameObject.SetActive(true);
                _termTextPanelMap[term] = panel;
            }
        }
    }
}
