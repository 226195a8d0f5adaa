using System.Linq;
using UnityEngine;

namespace Meltavio.CompletionistMap;

/// <summary>
/// What a style pass decided for one marker. Clear resets it to white, scale 1 and no sprite.
/// </summary>
public class ColorCarrier
{
    public Color color = Color.white;
    public float localScale = 1f;
    public Sprite sprite;

    public void Clear()
    {
        color = Color.white;
        localScale = 1f;
        sprite = null;
    }
}

public static class MapStylingParameters
{
    public static float TextScale = 1f;
}

public static class MapStyles
{
    private static readonly Color _fallbackColor = new(0.6f, 0.6f, 0.6f, 1f);

    /// <summary>
    /// The look of a marker no filter or item styles: a grey dot on the template's sprite.
    /// </summary>
    public static void Fallback(GameObject marker, ColorCarrier carrier)
    {
        carrier.color = _fallbackColor;
    }

    public static Sprite GetSpriteFromItem(SavedItem item)
    {
        return item ? item.GetPopupIcon() : null;
    }
}

public class SimpleSpriteStyle(Sprite sprite)
{
    public void Show(GameObject marker, ColorCarrier carrier)
    {
        carrier.sprite = sprite;
    }
}

/// <summary>
/// The sprite is looked up by asset name among the loaded sprites on first use, since icons are
/// built off the main thread. A blank placeholder stands in when no such sprite is loaded.
/// </summary>
public class AssetBundleBasedIconStyle(string spriteAssetName)
{
    private static Sprite _placeholder;
    private Sprite _sprite;
    private bool _searched;

    public void Show(GameObject marker, ColorCarrier carrier)
    {
        if (!_searched)
        {
            _searched = true;
            _sprite = Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(x => x.name == spriteAssetName);
        }

        if (!_sprite && !_placeholder)
            _placeholder = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), new Vector2(.5f, .5f));
        carrier.sprite = _sprite ? _sprite : _placeholder;
    }
}
