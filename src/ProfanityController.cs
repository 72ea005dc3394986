using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Checks user names and masks chat words against the word list in Resources/ProfanityWords.
/// </summary>
public class ProfanityController : MonoBehaviour
{
    private static ProfanityController _singleton;
    public static ProfanityController Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"ProfanityController instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private string[] badWords = new string[0];

    private void Awake()
    {
        Singleton = this;

        TextAsset wordList = Resources.Load<TextAsset>("ProfanityWords");
        if (wordList != null)
            badWords = wordList.text.ToLowerInvariant().Split(new[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// A name is refused when any listed word appears anywhere in it, whatever the case.
    /// </summary>
    public bool IsBadWord(string text)
    {
        string lower = text.ToLowerInvariant();
        foreach (string word in badWords)
        {
            if (lower.Contains(word))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Each word of the sentence that holds a listed word is replaced by as many asterisks;
    /// spacing and every other word are kept.
    /// </summary>
    public string FilterSentence(string sentence)
    {
        return Regex.Replace(sentence, "\\w+", match => IsBadWord(match.Value) ? new string('*', match.Length) : match.Value);
    }
}
