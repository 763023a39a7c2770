/*
 * Serializable, read-only holder for a result category's title, result text and special text, set
 * in the Inspector or through the three-argument constructor.
 */
using UnityEngine;

[System.Serializable]
public class GameResultCategory
{
    [SerializeField] private string _title;
    [SerializeField] private string _resultText;
    [SerializeField] private string _specialText;

    public string Title => _title;
    public string ResultText => _resultText;
    public string SpecialText => _specialText;

    public GameResultCategory() { }

    public GameResultCategory(string title, string resultText, string specialText)
    {
        _title = title;
        _resultText = resultText;
        _specialText = specialText;
    }
}
