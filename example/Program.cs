// Plays the game's part for the mod: loads the module from Module/ as the game does, calls its
// submodule, starts a campaign from a campaign file, then takes the player's actions from
// standard input, one a line: companion, options, set NAME VALUE, click COMMAND.
// Usage: Example.exe [CAMPAIGN.xml [new|saved]]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MBOptionScreen.Attributes.v2;
using MBOptionScreen.Settings;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.MountAndBlade;

static class Program
{
    /// <summary>
    /// Taken relative to the working directory; SubModule.xml, the assembly and, through
    /// LoadedModules, the GUI movies are all found under it.
    /// </summary>
    const string ModuleFolder = "Module";
    /// <summary>
    /// NonPublic is needed because the two load hooks of MBSubModuleBase are protected and screen
    /// commands may be private; GetMethod given only a name finds public members alone.
    /// </summary>
    const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly Random Random = new();

    static void Main(string[] args)
    {
        var module = XDocument.Load(Path.Combine(ModuleFolder, "SubModule.xml")).Root;
        var subModule = module.Element("SubModules").Element("SubModule");
        // Registered before the submodule is called, because GauntletLayer.LoadMovie searches only
        // the folders in LoadedModules for GUI/Prefabs.
        Managed.LoadedModules.Add((Value(module, "Id"), Value(module, "Version"), Path.GetFullPath(ModuleFolder)));

        // This is the bin/Win64_Shipping_Client layout that PathProvider climbs two folders up
        // from, so the mod's config and log files land in Module.
        var assembly = Assembly.LoadFrom(Path.Combine(ModuleFolder, "bin", "Win64_Shipping_Client", Value(subModule, "DLLName")));
        // With throwOnError set to true, a wrong class name fails here instead of passing null to
        // CreateInstance.
        var core = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(Value(subModule, "SubModuleClassType"), true));
        // Both hooks are protected, so they are invoked by reflection, in this order: load first,
        // then the hook that runs before the main menu.
        typeof(MBSubModuleBase).GetMethod("OnSubModuleLoad", AnyInstance).Invoke(core, null);
        typeof(MBSubModuleBase).GetMethod("OnBeforeInitialModuleScreenSetAsRoot", AnyInstance).Invoke(core, null);

        // Both stay null without a campaign file; the guard on the companion case then sends that
        // action to the default branch.
        List<CharacterObject> templates = null;
        UrbanCharactersCampaignBehavior town = null;
        if (args.Length > 0)
        {
            var game = LoadGame(args[0]);
            // Set before the mod's hook runs; CoreTests expect a game with no campaign to be
            // skipped. An argument of "saved" picks SavedCampaign, and anything else, or no
            // argument, picks NewCampaign.
            Campaign.Current = new Campaign(args.Length > 1 && args[1] == "saved" ? Campaign.GameLoadingType.SavedCampaign : Campaign.GameLoadingType.NewCampaign);
            core.OnGameInitializationFinished(game);
            // Printed after the hook, so any template the mod changed on a hero shows here.
            foreach (var hero in game.ObjectManager.GetObjectTypeList<Hero>())
            {
                Console.WriteLine($"Hero {hero.Name}: template {hero.Template.StringId}, culture {hero.CharacterObject.Culture?.StringId}");
            }
            // Holds only Character entries, because the character each Hero builds for itself is
            // not registered.
            templates = game.ObjectManager.GetObjectTypeList<CharacterObject>();
            town = new UrbanCharactersCampaignBehavior(templates);
        }

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries drops repeated spaces. A blank line gives no words, so
            // FirstOrDefault is null and case null skips the line without printing the screen.
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case null:
                        continue;
                    case "companion" when town != null:
                        // The template is drawn uniformly from all characters, and CreateCompanion
                        // appends, so Last is the new hero. With 3 women among 4 companions, the
                        // share prints as about 75%.
                        town.CreateCompanion(templates[Random.Next(templates.Count)]);
                        var came = town.Companions.Last();
                        var women = town.Companions.Count(c => c.IsFemale);
                        Console.WriteLine($"Companion {came.Name}: template {came.Template.StringId}, {(came.IsFemale ? "female" : "male")}; women {women} of {town.Companions.Count} ({(double)women / town.Companions.Count:P0})");
                        continue;
                    case "options":
                        // The settings class is the first type whose direct base is a constructed
                        // AttributeSettings<T>; First throws if the assembly has none.
                        var settingsType = assembly.GetTypes().First(t => t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(AttributeSettings<>));
                        // Sets the marked bool to true on a fresh instance; whatever screen the
                        // setter leaves on top is printed after the switch.
                        settingsType.GetProperties().First(p => p.GetCustomAttribute<SettingPropertyBoolAttribute>()?.DisplayName == "Click this to open the settings")
                            .SetValue(Activator.CreateInstance(settingsType), true);
                        break;
                    // NAME is either a bound property of the top view model or CULTURE.PROPERTY.
                    // For example, set abc.X 1 sets X on the CultureList row whose Value is abc.
                    case "set" when words.Length == 3:
                        var dot = words[1].IndexOf('.');
                        var target = (object)Layer().DataSource;
                        // The test is dot > 0, not >= 0. With no dot (-1), Substring(dot + 1) is
                        // the whole name; with a leading dot (0), the dot is dropped. Both cases
                        // set the property on the view model itself.
                        if (dot > 0)
                        {
                            target = ((IEnumerable)target.GetType().GetProperty("CultureList").GetValue(target)).Cast<object>()
                                .First(row => (string)row.GetType().GetProperty("Value").GetValue(row) == words[1].Substring(0, dot));
                        }
                        // Bound lets through only names the movie binds, so a property the screen
                        // does not show cannot be set.
                        var property = target.GetType().GetProperty(Bound(words[1].Substring(dot + 1)));
                        // Invariant culture makes 0.8 parse the same under any system locale; text
                        // that does not fit the property type throws and is reported below.
                        property.SetValue(target, Convert.ChangeType(words[2], property.PropertyType, CultureInfo.InvariantCulture));
                        break;
                    case "click" when words.Length == 2:
                        var viewModel = Layer().DataSource;
                        // No arguments are passed, so only parameterless commands can be clicked.
                        viewModel.GetType().GetMethod(Bound(words[1]), AnyInstance).Invoke(viewModel, null);
                        break;
                    default:
                        Console.WriteLine($"Unknown action: {line}");
                        continue;
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown inside an invoked setter or command arrive wrapped in
                // TargetInvocationException, and the inner message is the useful one. The screen
                // is still printed after a failure.
                Console.WriteLine($"Failed: {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}");
            }
            PrintScreen();
        }
    }

    /// <summary>
    /// Reads the value attribute of a named child, as in &lt;Id value="x"/&gt;. A missing child
    /// throws NullReferenceException, and a missing attribute gives null.
    /// </summary>
    static string Value(XElement element, string name) => (string)element.Element(name).Attribute("value");

    /// <summary>Builds the game from a campaign file: its cultures, characters and heroes.</summary>
    static Game LoadGame(string campaignFile)
    {
        // The order is cultures, then characters, then heroes, because each later kind looks up an
        // earlier one by id. GetObject gives null for an id not yet registered.
        var game = new Game();
        var objects = game.ObjectManager;
        var campaign = XDocument.Load(campaignFile).Root;
        foreach (var culture in campaign.Elements("Culture"))
        {
            objects.RegisterObject(new CultureObject { StringId = (string)culture.Attribute("id") });
        }
        foreach (var character in campaign.Elements("Character"))
        {
            // The female attribute is cast to bool, so a Character without it throws.
            objects.RegisterObject(new CharacterObject
            {
                StringId = (string)character.Attribute("id"),
                Name = (string)character.Attribute("name"),
                IsFemale = (bool)character.Attribute("female"),
                Culture = objects.GetObject<CultureObject>((string)character.Attribute("culture")),
            });
        }
        foreach (var hero in campaign.Elements("Hero"))
        {
            objects.RegisterObject(new Hero(objects.GetObject<CharacterObject>((string)hero.Attribute("template"))));
        }
        return game;
    }

    /// <summary>
    /// Throws the same message when no screen is open and when the top screen has no layer.
    /// </summary>
    static GauntletLayer Layer() => ScreenManager.TopScreen?.Layers.FirstOrDefault() ?? throw new InvalidOperationException("No screen is open");

    /// <summary>The names that the movie binds: properties (@Name), lists ({Name}) and commands.</summary>
    static HashSet<string> Bindings(GauntletLayer layer) => new(layer.Movie.Descendants().Attributes()
        .Where(a => a.Value.StartsWith("@") || a.Value.StartsWith("{") || a.Name.LocalName.StartsWith("Command."))
        .Select(a => a.Value.Trim('@', '{', '}')));

    static string Bound(string name) => Bindings(Layer()).Contains(name) ? name : throw new ArgumentException($"The movie binds no {name}");

    static void PrintScreen()
    {
        if (ScreenManager.TopScreen == null)
        {
            Console.WriteLine("No screen is open");
            return;
        }
        var layer = Layer();
        Console.Write($"{ScreenManager.TopScreen.GetType().Name}:");
        // The binding set is computed once and passed down, so list rows are filtered by the same
        // names as the view model.
        Print(layer.DataSource, Bindings(layer), "  ");
    }

    /// <summary>Prints the bound values of a view model on one line, then the rows of its lists.</summary>
    static void Print(object viewModel, HashSet<string> bindings, string indent)
    {
        var lists = new List<IEnumerable>();
        foreach (var property in viewModel.GetType().GetProperties().Where(p => bindings.Contains(p.Name)))
        {
            var value = property.GetValue(viewModel);
            // A string is itself IEnumerable, so it is excluded and printed as a value. A null
            // value prints as empty.
            if (value is IEnumerable rows && !(value is string))
            {
                lists.Add(rows);
            }
            else
            {
                Console.Write($" {property.Name} = {value};");
            }
        }
        Console.WriteLine();
        // Rows of all lists print one per line, two spaces deeper at each level, and a row's own
        // lists recurse further.
        foreach (var row in lists.SelectMany(rows => rows.Cast<object>()))
        {
            Console.Write(indent);
            Print(row, bindings, indent + "  ");
        }
    }
}
