// Plays the game's part: loads the add-on through its manifest, sets up a lord beside the player,
// runs the conversation from "lord_demand", then ends the battle.
// Arguments: the lord's valor and honor (default 0 0), then who is taken prisoner: none, lord or player.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

int valor = args.Length > 0 ? int.Parse(args[0]) : 0;
int honor = args.Length > 1 ? int.Parse(args[1]) : 0;
// Any value other than "lord" or "player" leaves both heroes free at the battle's end.
string prisoner = args.Length > 2 ? args[2] : "none";

// The game's loader: the manifest names the DLL and the class to create.
XElement subModuleXml = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Descendants("SubModule").First();
string dllName = subModuleXml.Element("DLLName").Attribute("value").Value;
string classType = subModuleXml.Element("SubModuleClassType").Attribute("value").Value;
Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, dllName));
// GetType with true throws when the class is missing, and the cast throws if the class does not
// derive from MBSubModuleBase.
var subModule = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(classType, true));
Console.WriteLine($"Loaded {classType} from {dllName}");

// Creating the campaign makes it Current, which CampaignEvents, the new parties and the static
// hero lookups all read, so it must come first.
var campaign = new Campaign();
var starter = new CampaignGameStarter();
subModule.OnGameStart(new Game { GameType = campaign }, starter);
foreach (CampaignBehaviorBase behavior in starter.CampaignBehaviors)
{
    // Behaviors attach their listeners here, before the launch event below is raised.
    behavior.RegisterEvents();
}
CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);

var recruit = new CharacterObject();
var player = new Hero();
var lord = new Hero();
lord.Traits.Valor = valor;
lord.Traits.Honor = honor;
var playerParty = new MobileParty { Position = new Vec2(0f, 0f) };
playerParty.AddElementToMemberRoster(player.CharacterObject, 1, true);
playerParty.AddElementToMemberRoster(recruit, 20, false);
var lordParty = new MobileParty { Position = new Vec2(2f, 0f), IsLordParty = true };
lordParty.AddElementToMemberRoster(lord.CharacterObject, 1, true);
lordParty.AddElementToMemberRoster(recruit, 30, false);
campaign.MainHero = player;
campaign.MainParty = playerParty;
campaign.ConversationHero = lord;
campaign.ConversationParty = lordParty;
Console.WriteLine($"Lord's valor {valor}, honor {honor}");

void PrintParties() => Console.WriteLine($"Player's party: {playerParty.MemberRoster.TotalManCount} men; lord's party: {lordParty.MemberRoster.TotalManCount} men");

string token = "lord_demand";
while (token != "close_window" && token != "lord_pretalk")
{
    // ChooseLine returns null when no line fits the token, and the following line would then
    // throw.
    ConversationSentence line = starter.ChooseLine(token);
    Console.WriteLine($"{(line.IsPlayer ? "Player" : "Lord")}: {line.Text}");
    line.Consequence?.Invoke();
    token = line.OutputToken;
}
Console.WriteLine($"Conversation ends in {token}");
PrintParties();

if (token == "close_window")
{
    lord.IsPrisoner = prisoner == "lord";
    player.IsPrisoner = prisoner == "player";
    Console.WriteLine($"Battle over; taken prisoner: {prisoner}");
    CampaignEvents.MapEventEnded.Invoke(new MapEvent { IsPlayerMapEvent = true });
    PrintParties();
}
