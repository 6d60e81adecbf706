using Pixelplacement;
using SPTESL;
using UnityEngine;
using UnityEngine.UI;

namespace TeslRebornPlugin.Utils;

public static class BannerTitleUtility
{
    /// <summary>
    /// Updates the banner title sprite based on the card rarity.
    /// </summary>
    /// <param name="image">Image to update</param>
    /// <param name="rarity">Rarity to use</param>
    /// <returns>Updated image</returns>
    public static Image UpdateBannerTitle(Image image, CardRarity rarity)
    {
        // Only EPIC titles get the custom banner; every other rarity returns the image untouched.
        if(rarity != CardRarity.EPIC)
        {
            return image;
        }
        
        // overrideSprite is set rather than sprite, so the image's own sprite stays assigned
        // underneath.
        image.overrideSprite = UIResourceManager.Instance.GetTitleBannerSprite(rarity);

        return UpdateBannerColor(image, rarity);
    }
    
    /// <summary>
    /// Updates the banner title sprite color based on the card rarity.
    /// </summary>
    /// <param name="image">Image to update</param>
    /// <param name="rarity">Rarity to use</param>
    /// <returns>Updated image</returns>
    public static Image UpdateBannerColor(Image image, CardRarity rarity)
    {
        // Same EPIC-only rule as UpdateBannerTitle, so calling this alone on other rarities is a
        // no-op.
        if(rarity != CardRarity.EPIC)
        {
            return image;
        }
        
        // An opaque orange-gold tint, RGB (1, 0.75, 0).
        image.color = new Color(1f, 0.75f, 0f, 1f);

        return image;
    }
}
