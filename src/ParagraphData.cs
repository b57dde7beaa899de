/// <summary>
/// The saved record of one cached paragraph, written by ParagraphPanel.Save and read back on continue.
/// </summary>
[System.Serializable]
public class ParagraphData
{
    public enum PortraitPosition
    {
        None,
        Left,
        Right
    }

    public int _order;
    public string _text;
    public PortraitPosition _portraitPosition;
    public bool _isDialogue;
    public string _portraitCharacterName;
    public string _portraitSpritePath;
}
