/*
 * Loads named emoji sheets from images/emojis under the plugin folder. Each sheet is a JSON
 * definition, giving the cell size and groups of sprites with 1-based row, column, name and ASCII
 * forms, plus a PNG. LoadSingle builds a TextMeshPro sprite asset with one slot per grid cell and
 * caches the result by name. The lookup helpers search the groups in order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using TMPro;
using UnityEngine;

namespace TeslRebornPlugin.Utils.RichText;

public class EmojiSheetLoader
{
    /// <summary>
    /// Keyed by sheet name; only fully built sheets are stored, so a failed load is retried on the
    /// next call.
    /// </summary>
    private Dictionary<string, EmojiSpriteSheet> _loadedSheets = [];
    
    [System.Serializable]
    public class EmojiSpriteDefinition
    {
        /// <summary>
        /// Row and Column are 1-based, and row 1 is the top row of the image.
        /// </summary>
        public int Row;
        public int Column;
        public string Name;
        /// <summary>
        /// Lookups test whether this text contains the typed word, so one field can list several
        /// variants separated by spaces.
        /// </summary>
        public string Ascii;
    }

    /// <summary>
    /// Contains a list of sprites with a group name
    /// </summary>
    [System.Serializable]
    public class EmojiSpriteSheetGroup
    {
        public string Name;
        public List<EmojiSpriteDefinition> Sprites;

        /// <summary>
        /// Finds a sprite from one of its ascii variants
        /// </summary>
        /// <param name="ascii">Ascii variant</param>
        /// <returns>Sprite</returns>
        public EmojiSpriteDefinition GetSpriteDefinitionByAscii(string ascii)
        {
            // Returns the first sprite in list order whose Ascii contains the input; sprites with
            // a null Ascii are skipped.
            return Sprites.FirstOrDefault(s => s.Ascii != null && s.Ascii.Contains(ascii));
        }
        
        /// <summary>
        /// Finds a sprite by name
        /// </summary>
        /// <param name="name">Name to search</param>
        /// <returns>Sprite</returns>
        public EmojiSpriteDefinition GetSpriteDefinitionByName(string name)
        {
            // Matches names exactly and is case-sensitive.
            return Sprites.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// Finds sprites in this group by their name
        /// </summary>
        /// <param name="name">Name to search</param>
        /// <returns>List of sprites.</returns>
        public List<EmojiSpriteDefinition> FindSpriteDefinitionsByName(string name)
        {
            // Substring match; every sprite's Name must be non-null, because Contains is called on
            // it.
            return Sprites.FindAll(s => s.Name.Contains(name));
        }
    }
    
    [System.Serializable]
    public class EmojiSpriteSheetDefinition
    {
        /// <summary>
        /// Width and height in pixels of each square cell; LoadSingle rejects values of zero or
        /// less.
        /// </summary>
        public int SpriteSize;
        public List<EmojiSpriteSheetGroup> Groups;
    }
    
    public class EmojiSpriteSheet
    {
        public EmojiSpriteSheetDefinition Definition;
        public TMP_SpriteAsset Asset;
        /// <summary>
        /// Rows and Columns count whole cells only and are set once in the constructor.
        /// </summary>
        public int Rows;
        public int Columns;
        
        public EmojiSpriteSheet(EmojiSpriteSheetDefinition definition, Texture2D texture, Shader shader)
        {
            // Set the initial state
            Definition = definition;
            // Integer division drops leftover pixels: a 520-pixel-wide texture with 64-pixel cells
            // gives 8 columns.
            Columns = texture.width / definition.SpriteSize;
            Rows = texture.height / definition.SpriteSize;

            // Initialize asset with texture and shader
            InitializeSpriteAsset(texture, shader);
        }

        /// <summary>
        /// Gets a sprite definition by its ascii variant. 
        /// </summary>
        /// <param name="ascii">Ascii variant</param>
        /// <returns>Sprite</returns>
        public EmojiSpriteDefinition GetSpriteDefinitionByAscii(string ascii)
        {
            // The first match wins, in group order, so an ASCII form used in two groups resolves
            // to the earlier group.
            foreach (var group in Definition.Groups)
            {
                var item = group.GetSpriteDefinitionByAscii(ascii);
                if (item != null)
                {
                    return item;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Gets a sprite definition by its name.
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>Sprite</returns>
        public EmojiSpriteDefinition GetSpriteDefinitionByName(string name)
        {
            foreach (var group in Definition.Groups)
            {
                var item = group.GetSpriteDefinitionByName(name);
                if (item != null)
                {
                    return item;
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Finds all sprites whose name contains the input value.
        /// </summary>
        /// <param name="name">Name to search</param>
        /// <returns>List of sprites</returns>
        public List<EmojiSpriteDefinition> FindSpriteDefinitionsByName(string name)
        {
            // Collects matches from all groups, keeping group order and then list order.
            List<EmojiSpriteDefinition> sprites = [];
            
            foreach (var group in Definition.Groups)
            {
                sprites.AddRange(group.FindSpriteDefinitionsByName(name));
            }
            
            return sprites;
        }
        
        /// <summary>
        /// Gets the index of a sprite by its name.
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>Sprite index</returns>
        public int GetSpriteIndexByName(string name)
        {
            var item = GetSpriteDefinitionByName(name);
            
            if (item != null)
            {
                return GetSpriteIndex(item);
            }
            
            // Returns -1 when no sprite has that name.
            return -1;
        }
        
        /// <summary>
        /// Gets the sprite index from its definition.
        /// </summary>
        /// <param name="sprite">Sprite definition</param>
        /// <returns>Sprite index</returns>
        public int GetSpriteIndex(EmojiSpriteDefinition sprite)
        {
            // Converts the 1-based position to a 0-based row-major index; with 8 columns, Row 2
            // and Column 3 give 1*8 + 2 = 10.
            return (sprite.Row -1) * Columns + (sprite.Column -1);
        }
        
        public int GetSpriteXOffset(EmojiSpriteDefinition sprite)
        {
            // Left edge in pixels; Column 3 with 64-pixel cells gives 128.
            return (sprite.Column -1) * Definition.SpriteSize;
        }
        
        public int GetSpriteYOffset(EmojiSpriteDefinition sprite)
        {
            // Gives the distance from the image top to the bottom edge of the row.
            // InitializeSpriteAsset subtracts it from the texture height to get Unity's bottom-up
            // y; with 512 pixels, 64-pixel cells and row 1, y is 448.
            return sprite.Row * Definition.SpriteSize;
        }
        
        private void InitializeSpriteAsset(Texture2D texture, Shader shader)
        {
            // The material pairs the TextMeshPro sprite shader with the sheet texture.
            var material = new Material(shader)
            {
                mainTexture = texture
            };
            
            Asset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
            Asset.spriteSheet = texture;
            Asset.material = material;
            // The list is pre-filled with one null per grid cell so sprites can be placed by index
            // in any order; cells without a definition stay null.
            Asset.spriteInfoList = [];
                
            for (var i = 0; i < Columns * Rows; i++)
            {
                Asset.spriteInfoList.Add(null);
            }
            
            foreach (var group in Definition.Groups)
            {
                foreach (var sprite in group.Sprites)
                {
                    // A sprite positioned outside the grid is logged and skipped instead of being
                    // placed.
                    if (sprite.Column < 1 || sprite.Row < 1 || sprite.Column > Columns || sprite.Row > Rows)
                    {
                        Plugin.Logger.LogError($"Invalid [column x row] position for sprite \"{sprite.Name}\". Column and row values must be from 1 to [{Columns} x {Rows}]");
                        continue;
                    }
                    
                    var index = GetSpriteIndex(sprite);
                    // id and unicode are both the grid index, the same number RichTextFormatter
                    // writes into sprite tags. Each glyph is one cell wide and advances by one
                    // cell, with yOffset at 80% of the cell size (51.2 for 64-pixel cells).
                    var item = new TMP_Sprite
                    {
                        id = index,
                        name = sprite.Name,
                        unicode = index,
                        x = GetSpriteXOffset(sprite),
                        y = Asset.spriteSheet.height - GetSpriteYOffset(sprite),
                        width = Definition.SpriteSize,
                        height = Definition.SpriteSize,
                        xOffset = 0,
                        yOffset = Definition.SpriteSize * 0.8f,
                        xAdvance = Definition.SpriteSize,
                        scale = 1
                    };
                        
                    if (index > Columns * Rows -1)
                    {
                        Plugin.Logger.LogError($"Calculated sprite index {index} for sprite \"{sprite.Name}\" exceeds the maximum index of {Asset.spriteInfoList.Count -1}. Check the column and row values for this sprite.");
                        continue;
                    }
                        
                    // When two definitions share a cell, the one processed later overwrites the
                    // earlier.
                    Asset.spriteInfoList[index] = item;
                }
            }
        }
    }

    /// <summary>
    /// Returns the cached sheet if present. Otherwise it checks both files and the shader, parses
    /// the JSON with LitJson, decodes the PNG, then builds and caches the sheet. Any failure is
    /// logged and returns null.
    /// </summary>
    public EmojiSpriteSheet LoadSingle(string spriteSheetName)
    {
        if(_loadedSheets.ContainsKey(spriteSheetName))
        {
            return _loadedSheets[spriteSheetName];
        }
        
        // Both files share the sheet name: images/emojis/<name>.json and images/emojis/<name>.png.
        var path = Path.Combine(Plugin.GetImagesPath(), "emojis");
        var jsonPath = Path.Combine(path, spriteSheetName + ".json");
        var imagePath = Path.Combine(path, spriteSheetName + ".png");

        if (!File.Exists(jsonPath))
        {
            Plugin.Logger.LogError($"JSON file not found at: {jsonPath}");
            return null;
        }

        if (!File.Exists(imagePath))
        {
            Plugin.Logger.LogError($"Image file not found at: {imagePath}");
            return null;
        }
        
        // Without this shader the sprite material cannot be built, so loading stops.
        var shader = Shader.Find("TextMeshPro/Sprite");
        
        if (shader == null)
        {
            Plugin.Logger.LogError("Could not find TextMeshPro/Sprite shader!");
            return null;
        }
        
        var jsonDef = JsonMapper.ToObject<EmojiSpriteSheetDefinition>(File.ReadAllText(jsonPath));
        // A SpriteSize of zero would make the integer division in the EmojiSpriteSheet constructor
        // throw, and a null Groups would fail in every lookup.
        if (jsonDef == null || jsonDef.Groups == null || jsonDef.SpriteSize <= 0)
        {
            Plugin.Logger.LogError($"Failed to deserialize sprite sheet JSON: {jsonPath}");
            return null;
        }

        var textureData = File.ReadAllBytes(imagePath);
        // The 2x2 size is a placeholder; LoadImage replaces the size and contents with the decoded
        // PNG, and false means no mipmaps.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Trilinear
        };
        texture.LoadImage(textureData);

        var result = new EmojiSpriteSheet(jsonDef, texture, shader);
        // The count is Columns * Rows slots, empty cells included, not the number of defined
        // sprites.
        Plugin.Logger.LogInfo($"Successfully created sprite sheet with {result.Asset.spriteInfoList.Count} sprites!");

        _loadedSheets[spriteSheetName] = result;
        
        return result;
    }
}
