/*
 * Turns plain text into TextMeshPro rich text. Space-separated words that are deck codes or
 * http(s) URLs become colored link tags, and 2–3 character emoticons become sprite tags. A second
 * pass then replaces :name: tokens with sprites. Link ids longer than the limit are stored under
 * short "ref:N" keys that ResolveLinkId maps back.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Pixelplacement;
using TMPro;
using UnityEngine;

namespace TeslRebornPlugin.Utils.RichText;

public class RichTextFormatter
{
    /// <summary>
    /// Link ids longer than this many characters are replaced by a short reference.
    /// </summary>
    private const int maxRichTextLinkIdLength = 120;
    
    private EmojiSheetLoader.EmojiSpriteSheet _emojiSpriteSheet;
    public EmojiSheetLoader.EmojiSpriteSheet EmojiSpriteSheet => _emojiSpriteSheet;
    
    private readonly string _linkColor;
    public string LinkColor => _linkColor;

    /// <summary>
    /// Maps "ref:N" keys to full link ids; it is never cleared, and each shortening adds a new
    /// entry, even for a repeated link.
    /// </summary>
    private readonly Dictionary<string, string> _richTextLinkIdLookup = [];
    
    public RichTextFormatter(EmojiSheetLoader.EmojiSpriteSheet emojiSpriteSheet, string linkColor)
    {
        _emojiSpriteSheet = emojiSpriteSheet;
        _linkColor = linkColor;
    }
    
    /// <summary>
    /// Formats the input value into a string formatted with the processed emoji tags.
    /// </summary>
    /// <param name="value">Input value</param>
    /// <returns>Formatted string</returns>
    public string Format(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }
        
        // Splits on single spaces; runs of spaces produce empty words that pass through unchanged,
        // so the original spacing survives the Join.
        var words = value.Split(' ');
        
        
        for (var i = 0; i < words.Length; i++)
        {
            var word = words[i];
            
            // The deck check runs first, so a word it recognizes never becomes a URL or emoji
            // link.
            if(Singleton<SparkleServices.ServicesManager>.Instance.Inventory.CheckForDeckInString(word))
            {
                var linkId = ShortenLinkId("deck:" + word);
                
                words[i] = $"<link=\"{linkId}\"><mark={_linkColor}>{word}</mark></link>";
                
                continue;
            }
            
            // The '#' is escaped only for the well-formedness test; the link id and the displayed
            // text keep the original word.
            if(Regex.IsMatch(word, @"^(http|https)://") && Uri.IsWellFormedUriString(word.Replace("#", "%23"), UriKind.Absolute))
            {
                var linkId = ShortenLinkId(word);
                
                words[i] = $"<link=\"{linkId}\"><mark={_linkColor}><u>{word}</u></mark></link>";
                 
                continue;
            }
            
            
            // Only 2- or 3-character words are tried as emoticons, so ":)" can match but longer
            // words cannot.
            if (word.Length is >= 2 and <= 3)
            {
                var sprite = _emojiSpriteSheet.GetSpriteDefinitionByAscii(word);
                    
                if (sprite != null)
                {
                    var index = _emojiSpriteSheet.GetSpriteIndex(sprite);
                    
                    words[i] = $"<link=\"emoji+{sprite.Name}\"><size=130%><sprite={index}></size></link>";
                    
                    continue;
                }
            }
            
            words[i] = word;
        }

        var newValue = string.Join(" ", words);
        // Names must be lowercase letters, digits or underscores; ":smile:" becomes a sprite only
        // if the sheet defines "smile", and an unknown name stays as typed.
        var regex = new Regex(@":([a-z0-9_]+):");
        
        newValue = regex.Replace(newValue, match =>
        {
            var name = match.Groups[1].Value;
            var sprite = _emojiSpriteSheet.GetSpriteDefinitionByName(name);
            
            if (sprite != null)
            {
                var index = _emojiSpriteSheet.GetSpriteIndex(sprite);
                
                return $"<link=\"emoji+{sprite.Name}\"><size=130%><sprite={index}></size></link>";
            }
            
            return match.Value;
        });

        return newValue;
    }

    /// <summary>
    /// Resolves a rich text link id 
    /// </summary>
    public string ResolveLinkId(string linkId)
    {
        // Returns the stored full id for a "ref:N" key; any other id is returned unchanged, so ids
        // that were never shortened resolve to themselves.
        if (_richTextLinkIdLookup.TryGetValue(linkId, out var id))
        {
            return id;
        }
        
        return linkId;
    }

    private string ShortenLinkId(string linkId)
    {
        // A 130-character URL on the first shortening becomes "ref:0".
        if (linkId == "" || linkId.Length <= maxRichTextLinkIdLength)
        {
            return linkId;
        }
            
        // N is the current entry count, which stays unique because entries are never removed.
        var value = "ref:" + _richTextLinkIdLookup.Count;
        _richTextLinkIdLookup[value] = linkId;
        return value; 
    }
}
