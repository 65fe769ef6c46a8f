// Stand-in for the game (TaleWorlds' assemblies), which is a host and is not rebuilt: a plain
// replacement holding only the types and members that the mod and the example use, enough for
// the mod's code to run outside the game.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.DotNet;
using TaleWorlds.Library;

namespace TaleWorlds.DotNet
{
    public static class Managed
    {
        /// <summary>The modules the host has loaded, in load order.</summary>
        public static readonly List<(string Id, string Version, string Folder)> LoadedModules = new();

        /// <summary>
        /// Gives a fixed text in this stub, while the game reports its own version.
        /// </summary>
        public static string GetVersionStr() => "v1.0.0 (stand-in)";

        public static string GetModulesVersionStr() => string.Join(Environment.NewLine, LoadedModules.Select(m => $"{m.Id}#{m.Version}"));
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected virtual void OnSubModuleLoad() { }

        protected virtual void OnBeforeInitialModuleScreenSetAsRoot() { }

        public virtual void OnGameInitializationFinished(Core.Game game) { }
    }
}

namespace TaleWorlds.Core
{
    public class MBObjectBase
    {
        public string StringId { get; set; }
    }

    public enum FormationClass { Infantry, Ranged, Cavalry, HorseArcher }

    public class BasicCharacterObject : MBObjectBase
    {
        private CultureObject _culture;

        public FormationClass FormationPositionPreference;

        public string Name { get; set; }
        public bool IsFemale { get; set; }
        public CultureObject Culture { get => _culture; set => _culture = value; }
    }

    public class MBObjectManager
    {
        private readonly List<MBObjectBase> _objects = new();

        public T RegisterObject<T>(T obj) where T : MBObjectBase
        {
            _objects.Add(obj);
            return obj;
        }

        public List<T> GetObjectTypeList<T>() where T : MBObjectBase => _objects.OfType<T>().ToList();

        public T GetObject<T>(string id) where T : MBObjectBase => _objects.OfType<T>().FirstOrDefault(o => o.StringId == id);
    }

    public class GameTextManager
    {
        public Dictionary<string, string> Texts { get; } = new();

        /// <summary>Reads a strings file: &lt;base&gt;&lt;strings&gt;&lt;string id="" text=""/&gt;...</summary>
        public void LoadGameTexts(string path)
        {
            foreach (var s in XDocument.Load(path).Root.Element("strings").Elements("string"))
                Texts[(string)s.Attribute("id")] = (string)s.Attribute("text");
        }
    }

    public class Game
    {
        public MBObjectManager ObjectManager { get; } = new();
        public GameTextManager GameTextManager { get; } = new();
    }

    public class InformationMessage
    {
        public InformationMessage(string information) => Information = information;

        public string Information { get; }
    }

    public static class InformationManager
    {
        /// <summary>
        /// Writes to the console in this stub, while the game shows the message in its on-screen
        /// message log.
        /// </summary>
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
    }
}

namespace TaleWorlds.CampaignSystem
{
    using TaleWorlds.Core;

    public class CultureObject : MBObjectBase { }

    public class CharacterObject : BasicCharacterObject
    {
#pragma warning disable CS0169 // the game fills these from its data; the mod copies them by reflection
        private string _originCharacterStringId;
        private string _battleEquipmentTemplate;
        private string _civilianEquipmentTemplate;
#pragma warning restore CS0169

        public Hero HeroObject { get; set; }
        public string BeardTags { get; set; }
        public string HairTags { get; set; }
        public string TattooTags { get; set; }
    }

    public class Hero : MBObjectBase
    {
        /// <summary>Makes a hero with a character of its own, copied from the template.</summary>
        public Hero(CharacterObject template)
        {
            StringId = template.StringId + "_hero";
            Template = template;
            CharacterObject = new CharacterObject { StringId = StringId, Name = template.Name, IsFemale = template.IsFemale, Culture = template.Culture, HeroObject = this };
        }

        public CharacterObject Template { get; set; }
        public CharacterObject CharacterObject { get; }
        public string Name => CharacterObject.Name;
        public bool IsFemale => CharacterObject.IsFemale;
    }

    public class EncyclopediaManager
    {
        /// <summary>
        /// Does nothing in this stub, while the game builds its encyclopedia pages here.
        /// </summary>
        public void CreateEncyclopediaPages() { }
    }

    public class Campaign
    {
        public enum GameLoadingType { NewCampaign, SavedCampaign }

        public Campaign(GameLoadingType loadingType) => CampaignGameLoadingType = loadingType;

        public static Campaign Current { get; set; }

        public GameLoadingType CampaignGameLoadingType { get; }
        public EncyclopediaManager EncyclopediaManager { get; } = new();
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    public class UrbanCharactersCampaignBehavior
    {
        private readonly List<Hero> _companions = new();
        private readonly List<CharacterObject> _companionTemplates;

        public UrbanCharactersCampaignBehavior(IEnumerable<CharacterObject> companionTemplates) => _companionTemplates = companionTemplates.ToList();

        public IReadOnlyList<Hero> Companions => _companions;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateCompanion(CharacterObject companionTemplate)
        {
            _companions.Add(new Hero(companionTemplate));
        }
    }
}

namespace TaleWorlds.Library
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataSourceProperty : Attribute { }

    [Flags]
    public enum InputUsageMask { Invalid = 0, Mouse = 1, Keys = 2, All = Mouse | Keys }

    public class MBBindingList<T> : System.Collections.ObjectModel.Collection<T> { }

    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RefreshValues() { }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace TaleWorlds.Engine.GauntletUI
{
    public class InputRestrictions
    {
        /// <summary>
        /// Both arguments are ignored in this stub, while in the game this sets the layer's mouse
        /// and input handling.
        /// </summary>
        public void SetInputRestrictions(bool isMouseVisible = true, InputUsageMask mask = InputUsageMask.All) { }
    }

    public class GauntletLayer
    {
        /// <summary>
        /// localOrder is ignored in this stub, while the game uses it to order layers.
        /// </summary>
        public GauntletLayer(int localOrder) { }

        public InputRestrictions InputRestrictions { get; } = new();
        public XDocument Movie { get; private set; }
        public ViewModel DataSource { get; private set; }

        /// <summary>Loads GUI/Prefabs/NAME.xml from the first loaded module that has it.</summary>
        public void LoadMovie(string movieName, ViewModel dataSource)
        {
            var path = Managed.LoadedModules.Select(m => Path.Combine(m.Folder, "GUI", "Prefabs", movieName + ".xml")).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("No loaded module has the movie " + movieName);
            Movie = XDocument.Load(path);
            DataSource = dataSource;
        }
    }
}

namespace TaleWorlds.Engine.Screens
{
    using TaleWorlds.Engine.GauntletUI;

    public abstract class ScreenBase
    {
        private readonly List<GauntletLayer> _layers = new();

        public IReadOnlyList<GauntletLayer> Layers => _layers;

        protected virtual void OnInitialize() { }

        protected virtual void OnFinalize() { }

        internal void Initialize() => OnInitialize();

        internal void Close() => OnFinalize();

        public void AddLayer(GauntletLayer layer) => _layers.Add(layer);

        public void RemoveLayer(GauntletLayer layer) => _layers.Remove(layer);
    }

    public static class ScreenManager
    {
        private static readonly Stack<ScreenBase> _screens = new();

        public static ScreenBase TopScreen => _screens.Count == 0 ? null : _screens.Peek();

        public static void PushScreen(ScreenBase screen)
        {
            screen.Initialize();
            _screens.Push(screen);
        }

        public static void PopScreen() => _screens.Pop().Close();
    }
}
