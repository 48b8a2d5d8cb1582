// Stand-in for the RainWorld game's interface code, not the game itself: Futile's atlases and sprites
// (kept as plain nodes with position, size and colour, so the screen can be printed), the HUD and its
// icons, the menu colours, and the Remix options classes, which keep their items.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using HUD;
using UnityEngine;

public static class Futile
{
    public static FAtlasManager atlasManager = new FAtlasManager();
}

public class FAtlasElement
{
    public string name;
    public Vector2 sourcePixelSize;
}

public class FAtlasManager
{
    readonly Dictionary<string, FAtlasElement> elements = new Dictionary<string, FAtlasElement>();

    /// <summary>Reads the atlas data file "path.txt" (frames and their source sizes) from the game's folder, beside the image "path.png".</summary>
    public void LoadAtlas(string atlasPath)
    {
        using var data = JsonDocument.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, atlasPath + ".txt")));
        foreach (var frame in data.RootElement.GetProperty("frames").EnumerateObject())
        {
            var size = frame.Value.GetProperty("sourceSize");
            var name = Path.GetFileNameWithoutExtension(frame.Name);
            elements[name] = new FAtlasElement { name = name, sourcePixelSize = new Vector2(size.GetProperty("w").GetSingle(), size.GetProperty("h").GetSingle()) };
        }
    }

    public FAtlasElement GetElementWithName(string elementName) =>
        elements.TryGetValue(elementName, out var element) ? element : throw new KeyNotFoundException("Couldn't find element named '" + elementName + "'");
}

public class FNode
{
    public float x, y;
    public FContainer container;

    public void RemoveFromContainer() => container?.RemoveChild(this);
}

public class FContainer : FNode
{
    public readonly List<FNode> children = new List<FNode>();

    public void AddChild(FNode node)
    {
        node.RemoveFromContainer();
        node.container = this;
        children.Add(node);
    }

    public void RemoveChild(FNode node)
    {
        children.Remove(node);
        node.container = null;
    }
}

public class FSprite : FNode
{
    public string elementName;
    public float width, height, anchorX = 0.5f;
    public Color color = Color.white;

    /// <summary>
    /// The element name is never looked up and width and height stay 0 here, unlike Futile, whose
    /// FSprite takes its element from the atlas manager and sizes itself from that element.
    /// </summary>
    public FSprite(string elementName, bool quadType = true) { this.elementName = elementName; }
}

namespace HUD
{
    public class HUD
    {
        public FContainer[] fContainers;
        public RainWorld rainWorld;
        public List<HudPart> parts = new List<HudPart>();

        public HUD(FContainer[] fContainers, RainWorld rainWorld) { this.fContainers = fContainers; this.rainWorld = rainWorld; }

        public void AddPart(HudPart part) => parts.Add(part);

        /// <summary>The game's own parts (food meter, karma and so on) are not modelled.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InitSinglePlayerHud(RoomCamera cam) => cam.hud = this;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InitMultiplayerHud(ArenaGameSession session) => session.hud = this;

        /// <summary>One game update, 40 a second.</summary>
        public void Update() => parts.ForEach(p => p.Update());

        /// <summary>One frame; timeStacker is how far it is between the last update and the next.</summary>
        public void Draw(float timeStacker) => parts.ForEach(p => p.Draw(timeStacker));
    }

    public class HudPart
    {
        public HUD hud;
        public HudPart(HUD hud) { this.hud = hud; }
        public virtual void Update() { }
        public virtual void Draw(float timeStacker) { }
    }

    public class IconSymbol
    {
        public struct IconSymbolData
        {
            public CreatureTemplate.Type critType;
            public AbstractPhysicalObject.AbstractObjectType itemType;
            public IconSymbolData(CreatureTemplate.Type critType, AbstractPhysicalObject.AbstractObjectType itemType) { this.critType = critType; this.itemType = itemType; }
        }

        public IconSymbolData iconData;
        public FContainer container;
        public FSprite symbolSprite;
        public string spriteName;
        public Color myColor = Color.white;
        public float graphWidth = 20f;

        public IconSymbol(IconSymbolData iconData, FContainer container) { this.iconData = iconData; this.container = container; }

        /// <summary>
        /// The showShadowSprites argument is ignored and only the symbol sprite is made, unlike the
        /// game's IconSymbol, which can also add shadow sprites.
        /// </summary>
        public void Show(bool showShadowSprites)
        {
            symbolSprite = new FSprite(spriteName);
            container.AddChild(symbolSprite);
        }

        public void Update() { }

        public void Draw(float timeStacker, Vector2 drawPos)
        {
            symbolSprite.x = drawPos.x;
            symbolSprite.y = drawPos.y;
            symbolSprite.color = myColor;
        }

        public void RemoveSprites() => symbolSprite?.RemoveFromContainer();
    }

    public class CreatureSymbol : IconSymbol
    {
        public CreatureSymbol(IconSymbolData iconData, FContainer container) : base(iconData, container) { spriteName = "Kill_" + iconData.critType; }

        public static IconSymbolData SymbolDataFromCreature(AbstractCreature creature) =>
            new IconSymbolData(creature.creatureTemplate.type, AbstractPhysicalObject.AbstractObjectType.Creature);
    }

    public class ItemSymbol : IconSymbol
    {
        public ItemSymbol(IconSymbolData iconData, FContainer container) : base(iconData, container) { spriteName = "Symbol_" + iconData.itemType; }

        /// <summary>Creatures carried as items have no item icon.</summary>
        public static IconSymbolData? SymbolDataFromItem(AbstractPhysicalObject item) =>
            item.type == AbstractPhysicalObject.AbstractObjectType.Creature ? null : new IconSymbolData(default, item.type);
    }
}

namespace Menu
{
    public class Menu
    {
        public enum MenuColors { MediumGrey }

        /// <summary>
        /// The colour argument is ignored, so every value gives the same grey.
        /// </summary>
        public static Color MenuRGB(MenuColors color) => new Color(0.6f, 0.6f, 0.6f);
    }

    public class PlayerResultBox
    {
        /// <summary>Symbols of the same creature collapse into a stack.</summary>
        public static bool CollapseCreatureSymbols(IconSymbol.IconSymbolData A, IconSymbol.IconSymbolData B) => A.critType == B.critType;
    }
}

namespace Menu.Remix
{
    public static class MachineConnector
    {
        static readonly Dictionary<string, MixedUI.OptionInterface> registered = new Dictionary<string, MixedUI.OptionInterface>();

        public static bool SetRegisteredOI(string modID, MixedUI.OptionInterface oi)
        {
            registered[modID] = oi;
            return true;
        }

        public static MixedUI.OptionInterface GetRegisteredOI(string modID) => registered.TryGetValue(modID, out var oi) ? oi : null;
    }
}

namespace Menu.Remix.MixedUI
{
    public class OptionInterface
    {
        public ConfigHolder config = new ConfigHolder();
        public OpTab[] Tabs;

        /// <summary>Called by the menu when it opens this mod's options.</summary>
        public virtual void Initialize() => Tabs = new OpTab[0];
    }

    public class ConfigHolder
    {
        /// <summary>
        /// Each call makes a new Configurable holding the default value, and the holder keeps no
        /// record of it, unlike Remix's ConfigHolder, which records what it binds.
        /// </summary>
        public Configurable<T> Bind<T>(string key, T defaultValue, ConfigurableInfo info) => new Configurable<T> { key = key, Value = defaultValue, info = info };
    }

    public class Configurable<T>
    {
        public string key;
        public T Value;
        public ConfigurableInfo info;
    }

    public abstract class ConfigAcceptableBase { }

    public class ConfigAcceptableRange<T> : ConfigAcceptableBase
    {
        public T min, max;
        public ConfigAcceptableRange(T minValue, T maxValue) { min = minValue; max = maxValue; }
    }

    public class ConfigurableInfo
    {
        public string description;
        public ConfigAcceptableBase acceptable;
        public object[] Tags;

        public ConfigurableInfo(string description, ConfigAcceptableBase acceptable = null, string autoTab = "", params object[] tags)
        {
            this.description = description;
            this.acceptable = acceptable;
            Tags = tags;
        }
    }

    public class OpTab
    {
        public OptionInterface owner;
        public string name;
        public List<UIelement> items = new List<UIelement>();

        public OpTab(OptionInterface owner, string name = "") { this.owner = owner; this.name = name; }

        public void AddItems(params UIelement[] items) => this.items.AddRange(items);
    }

    public class UIelement
    {
        public Vector2 pos;
        public string description;
    }

    public class OpCheckBox : UIelement
    {
        public Configurable<bool> cfgEntry;
        public OpCheckBox(Configurable<bool> config, Vector2 pos) { cfgEntry = config; this.pos = pos; }
    }

    public class OpUpdown : UIelement
    {
        public Configurable<float> cfgEntry;
        public float sizeX;
        public byte decimalNum;
        public OpUpdown(Configurable<float> config, Vector2 pos, float sizeX, byte decimalNum) { cfgEntry = config; this.pos = pos; this.sizeX = sizeX; this.decimalNum = decimalNum; }
    }

    public class OpLabel : UIelement
    {
        public string text;
        public bool bigText;
        public OpLabel(float posX, float posY, string text = "TEXT", bool bigText = false) { pos = new Vector2(posX, posY); this.text = text; this.bigText = bigText; }
    }
}
