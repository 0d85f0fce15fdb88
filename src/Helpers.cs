using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Ralnorex.Paradigm;

/// <summary>
/// Small shared helpers: prefabs and assets by Resources path, numbers and times as the UI shows
/// them, the "settings" type table, hashing.
/// </summary>
public static class Helpers
{
    /// <summary>
    /// The formats of ValueToText.Format, under the name NumberToHuman's callers use.
    /// </summary>
    public static class NumberToHumanFormat
    {
        public const ValueToText.Format Standard = ValueToText.Format.Standard;
        public const ValueToText.Format TwoLine = ValueToText.Format.TwoLine;
        public const ValueToText.Format SmallWord = ValueToText.Format.SmallWord;
        public const ValueToText.Format TwoLineSmallWord = ValueToText.Format.TwoLineSmallWord;
    }

    private static readonly string[] Words = { "thousand", "million", "billion", "trillion", "quadrillion",
        "quintillion", "sextillion", "septillion", "octillion", "nonillion", "decillion", "undecillion",
        "duodecillion", "tredecillion", "quattuordecillion", "quindecillion", "sexdecillion",
        "septendecillion", "octodecillion", "novemdecillion", "vigintillion" };

    private static readonly string[] SmallWords = { "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No",
        "Dc", "Ud", "Dd", "Td", "Qad", "Qid", "Sxd", "Spd", "Ocd", "Nod", "Vg" };

    /// <summary>
    /// An unparented copy of the prefab at a Resources path.
    /// </summary>
    public static GameObject create(string path)
    {
        return GameObject.Instantiate(Resources.Load<GameObject>(path));
    }

    /// <summary>
    /// The asset at a Resources path (a Sprite ...); a GameObject comes as a copy of the prefab.
    /// </summary>
    public static T create<T>(string path) where T : UnityEngine.Object
    {
        T asset = Resources.Load<T>(path);
        return asset is GameObject ? GameObject.Instantiate(asset) : asset;
    }

    public static T resourceLoad<T>(string path) where T : UnityEngine.Object
    {
        return Resources.Load<T>(path);
    }

    /// <summary>
    /// The active object whose hierarchy path ends with path, e.g. "titleContainer/toggle"; null
    /// while there is none.
    /// </summary>
    public static GameObject findByPath(string path)
    {
        return GameObject.Find(path);
    }

    /// <summary>
    /// A whole number as the UI shows it: below a thousand as it is, above in thousands, millions ...
    /// with digits significant digits, the word (or its short form) in a size tag when wordSize is
    /// given. E.g. "1234567" gives "1.23 million", TwoLine "1.23\nmillion", SmallWord "1.23M".
    /// </summary>
    public static string NumberToHuman(string number, ValueToText.Format format = NumberToHumanFormat.Standard, int wordSize = 0, int digits = 3)
    {
        if (format == ValueToText.Format.None)
            return number;
        string d = new BigInteger(number).ToString();
        string sign = d.StartsWith("-") ? "-" : string.Empty;
        d = d.TrimStart('-');
        int group = Math.Min((d.Length - 1) / 3, Words.Length);
        if (group == 0)
            return sign + d;
        int whole = d.Length - group * 3;
        string fraction = d.Substring(whole, Math.Max(0, Math.Min(digits, d.Length) - whole)).TrimEnd('0');
        bool small = format == ValueToText.Format.SmallWord || format == ValueToText.Format.TwoLineSmallWord;
        string word = small ? SmallWords[group - 1] : Words[group - 1];
        if (wordSize > 0)
            word = "<size=" + wordSize + ">" + word + "</size>";
        string separator = format == ValueToText.Format.TwoLine || format == ValueToText.Format.TwoLineSmallWord ? "\n" : small ? string.Empty : " ";
        return sign + d.Substring(0, whole) + (fraction.Length > 0 ? "." + fraction : string.Empty) + separator + word;
    }

    /// <summary>
    /// Seconds (rounded up) as days, hours, minutes and seconds, e.g. 3725 gives "1h 2m 5s"; parts
    /// keeps that many units from the largest (2 gives "1h 2m"), empty units are left out.
    /// </summary>
    public static string TimeToHuman(object seconds, int parts = 0)
    {
        long left = (long)Math.Max(0, Math.Ceiling(Convert.ToDouble(seconds, CultureInfo.InvariantCulture)));
        long[] sizes = { 86400, 3600, 60, 1 };
        string[] units = { "d", "h", "m", "s" };
        List<string> shown = new List<string>();
        int first = -1;
        for (int i = 0; i < sizes.Length; i++)
        {
            long n = left / sizes[i];
            left %= sizes[i];
            if (n > 0 && first < 0)
                first = i;
            if (first >= 0 && parts > 0 && i - first >= parts)
                break;
            if (n > 0)
                shown.Add(n + units[i]);
        }
        return shown.Count == 0 ? "0s" : string.Join(" ", shown.ToArray());
    }

    /// <summary>
    /// The "value" of a row of the "settings" type table, by id.
    /// </summary>
    public static string settingString(int id)
    {
        return TypeSelect.Select("settings", id).getString("value");
    }

    /// <summary>
    /// The "value" of the "settings" row whose "name" is name.
    /// </summary>
    public static string settingString(string name)
    {
        return TypeSelect.Select("settings").where("name", name, "=").first.getString("value");
    }

    public static int settingInt(int id)
    {
        return int.Parse(settingString(id), CultureInfo.InvariantCulture);
    }

    public static float settingFloat(int id)
    {
        return float.Parse(settingString(id), CultureInfo.InvariantCulture);
    }

    // "1" or "true" is on.
    public static bool settingBool(int id)
    {
        string v = settingString(id).Trim().ToLowerInvariant();
        return v == "1" || v == "true";
    }

    /// <summary>
    /// A colour from hex, "#RRGGBB" or "#RRGGBBAA" (the # is optional).
    /// </summary>
    public static Color stringToColor(string s)
    {
        s = s.Trim().TrimStart('#');
        uint v = uint.Parse(s, NumberStyles.HexNumber);
        if (s.Length == 6)
            v = v << 8 | 0xff;
        return new Color((v >> 24) / 255f, (v >> 16 & 0xff) / 255f, (v >> 8 & 0xff) / 255f, (v & 0xff) / 255f);
    }

    // Lowercase hex of the UTF-8 bytes' MD5.
    public static string MD5(string input)
    {
        byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(input));
        StringBuilder sb = new StringBuilder();
        foreach (byte b in hash)
            sb.Append(b.ToString("x2"));
        return sb.ToString();
    }

    public static string Base64Encode(string plainText)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
    }

    // Desktop players and editors (and the web player) point with a mouse; phones and tablets don't.
    public static bool isDesktop
    {
        get
        {
            return Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer;
        }
    }

    // A tablet-like screen: the short side at least 0.6 of the long one (4:3, 16:10), not a phone's 16:9.
    public static bool isScreenBig()
    {
        float longSide = Mathf.Max(Screen.width, Screen.height);
        return longSide > 0 && Mathf.Min(Screen.width, Screen.height) / longSide >= 0.6f;
    }
}
