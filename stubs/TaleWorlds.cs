// Stand-in for the game's API: it holds only what the add-on and its host part (the example and
// the tests) call, each member doing the plain work that its callers expect. It is not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.Library
{
    public struct Vec2
    {
        public float X, Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Distance(Vec2 other)
        {
            return (float)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        }
    }

    /// <summary>
    /// This Vec3 has no Z, unlike the game's Vec3, which holds three coordinates.
    /// </summary>
    public struct Vec3
    {
        public float X, Y;

        public Vec2 AsVec2 => new Vec2(X, Y);
    }
}

namespace TaleWorlds.Core
{
    public class Game
    {
        public GameType GameType;
    }

    public class GameType
    {
    }

    public interface IGameStarter
    {
    }

    public struct UniqueTroopDescriptor
    {
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        // The game's loader calls this; the example and the tests reach it through InternalsVisibleTo.
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarter)
        {
        }
    }
}

namespace TaleWorlds.CampaignSystem
{
    /// <summary>
    /// The world of one game; a new one becomes Current, so each game starts clean.
    /// </summary>
    public class Campaign : GameType
    {
        public static Campaign Current { get; private set; }

        public Hero MainHero, ConversationHero;
        public MobileParty MainParty, ConversationParty;
        public readonly List<MobileParty> Parties = new List<MobileParty>();
        public readonly List<Settlement> Settlements = new List<Settlement>();
        public readonly CampaignEvent<CampaignGameStarter> SessionLaunched = new CampaignEvent<CampaignGameStarter>();
        public readonly CampaignEvent<MapEvent> MapEventEnded = new CampaignEvent<MapEvent>();

        public Campaign()
        {
            Current = this;
        }
    }

    public class CampaignEvent<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        /// <summary>
        /// The owner is dropped in this stub; the game keeps it with each listener so that
        /// listeners can be cleared by owner.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action<T> action)
        {
            listeners.Add(action);
        }

        // Raised by the host.
        public void Invoke(T argument)
        {
            foreach (Action<T> listener in listeners)
            {
                listener(argument);
            }
        }
    }

    public static class CampaignEvents
    {
        public static CampaignEvent<CampaignGameStarter> OnSessionLaunchedEvent => Campaign.Current.SessionLaunched;
        public static CampaignEvent<MapEvent> MapEventEnded => Campaign.Current.MapEventEnded;
    }

    public class MapEvent
    {
        public bool IsPlayerMapEvent;
    }

    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class ConversationSentence
    {
        public delegate bool OnConditionDelegate();

        public delegate void OnConsequenceDelegate();

        public string InputToken, OutputToken, Text;
        public OnConditionDelegate Condition;
        public OnConsequenceDelegate Consequence;
        public int Priority;
        public bool IsPlayer;
    }

    public class CampaignGameStarter : IGameStarter
    {
        public readonly List<CampaignBehaviorBase> CampaignBehaviors = new List<CampaignBehaviorBase>();
        private readonly List<ConversationSentence> sentences = new List<ConversationSentence>();

        public void AddPlayerLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence, int priority)
        {
            AddDialogLine(id, inputToken, outputToken, text, condition, consequence, priority);
            sentences[sentences.Count - 1].IsPlayer = true;
        }

        public void AddDialogLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence, int priority)
        {
            sentences.Add(new ConversationSentence { InputToken = inputToken, OutputToken = outputToken, Text = text, Condition = condition, Consequence = consequence, Priority = priority });
        }

        /// <summary>
        /// The game's choice on a token: the lines are tried from the highest priority down, and
        /// the first whose condition holds is taken; a condition is run only when its line is tried.
        /// </summary>
        public ConversationSentence ChooseLine(string token)
        {
            return sentences.Where(s => s.InputToken == token).OrderByDescending(s => s.Priority)
                .FirstOrDefault(s => s.Condition == null || s.Condition());
        }
    }

    public class CharacterObject
    {
    }

    public class HeroTraits
    {
        public int Valor, Honor;
    }

    public class Hero
    {
        public static Hero MainHero => Campaign.Current.MainHero;
        public static Hero OneToOneConversationHero => Campaign.Current.ConversationHero;

        public readonly CharacterObject CharacterObject = new CharacterObject();
        public readonly HeroTraits Traits = new HeroTraits();
        public bool IsPrisoner;
        public int HitPoints = 100, MaxHitPoints = 100;

        public HeroTraits GetHeroTraits()
        {
            return Traits;
        }

        public bool IsHealthFull()
        {
            return HitPoints >= MaxHitPoints;
        }
    }

    public class TroopRoster
    {
        private readonly Dictionary<CharacterObject, int> counts = new Dictionary<CharacterObject, int>();

        public int TotalManCount => counts.Values.Sum();

        public int GetTroopCount(CharacterObject troop)
        {
            return counts.TryGetValue(troop, out int number) ? number : 0;
        }

        public bool Contains(CharacterObject troop)
        {
            return counts.ContainsKey(troop);
        }

        public void Add(TroopRoster other)
        {
            foreach (KeyValuePair<CharacterObject, int> element in other.counts)
            {
                AddToCounts(element.Key, element.Value);
            }
        }

        /// <summary>
        /// This stub ignores troopSeed and xp and only lowers the count, removing the entry at zero
        /// or below; the game's roster also keeps experience for each troop.
        /// </summary>
        public void RemoveTroop(CharacterObject troop, int numberToRemove, UniqueTroopDescriptor troopSeed, int xp)
        {
            AddToCounts(troop, -numberToRemove);
        }

        public void Reset()
        {
            counts.Clear();
        }

        internal void AddToCounts(CharacterObject troop, int number)
        {
            number += GetTroopCount(troop);
            if (number > 0)
            {
                counts[troop] = number;
            }
            else
            {
                counts.Remove(troop);
            }
        }
    }

    public class Army
    {
        public enum ArmyDispersionReason
        {
            Unknown
        }

        /// <summary>
        /// This stub only detaches the member parties and ignores the reason; the game also raises
        /// its army dispersal event with that reason.
        /// </summary>
        public void DisperseArmy(ArmyDispersionReason reason)
        {
            foreach (MobileParty party in Campaign.Current.Parties.Where(p => p.Army == this))
            {
                party.Army = null;
            }
        }
    }

    public class MobileParty
    {
        public static MobileParty MainParty => Campaign.Current.MainParty;
        public static MobileParty ConversationParty => Campaign.Current.ConversationParty;

        public readonly TroopRoster MemberRoster = new TroopRoster();
        public Army Army;
        public bool IsLordParty;
        public Vec2 Position;

        // A party exists in the campaign that is current when it is made.
        public MobileParty()
        {
            Campaign.Current.Parties.Add(this);
        }

        public Vec3 GetPosition()
        {
            return new Vec3 { X = Position.X, Y = Position.Y };
        }

        public float GetTrackDistanceToMainAgent()
        {
            return Position.Distance(MainParty.Position);
        }

        // A roster here keeps no order, so insertAtFront changes nothing.
        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront)
        {
            MemberRoster.AddToCounts(element, numberToAdd);
        }

        public static IEnumerable<MobileParty> FindPartiesAroundPosition(Vec2 position, float radius)
        {
            return Campaign.Current.Parties.Where(p => p.Position.Distance(position) <= radius);
        }
    }

    public class Settlement
    {
        public bool IsVillage;
        public Vec2 Position;

        public Settlement()
        {
            Campaign.Current.Settlements.Add(this);
        }

        public float GetTrackDistanceToMainAgent()
        {
            return Position.Distance(MobileParty.MainParty.Position);
        }

        public static IEnumerable<Settlement> FindSettlementsAroundPosition(Vec2 position, float radius)
        {
            return Campaign.Current.Settlements.Where(s => s.Position.Distance(position) <= radius);
        }
    }
}
