#pragma warning disable
using System.Collections.Generic;
using UnityEngine;
public class ProfanityController : MonoBehaviour { public static ProfanityController Singleton; public string FilterSentence(string s) => s; public bool IsBadWord(string s) => false; }
