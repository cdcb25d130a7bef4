using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace Duels
{
    /// <summary>
    /// Duel state lives in static fields, so only one duel can be set up at a time.
    /// </summary>
    public class TrialBehavior : CampaignBehaviorBase
    {
        // Keeps track if in Duel settings
        public static bool inDuelSetup = false;
        // Keeps track of variables of oppponent needed for duel
        public static Hero duelEnemy;
        /// <summary>
        /// The stored party is the one the enemy's troops return to once the battle ends.
        /// </summary>
        public static MobileParty duelEnemyParty;
        /// <summary>
        /// Both rosters hold every troop except the hero, so adding them back after the battle does
        /// not count the hero twice.
        /// </summary>
        public static TroopRoster duelEnemyRoster;
        public static TroopRoster duelHeroRoster;
        // Called after game loaded
        public override void RegisterEvents()
        {
            // Non-serialized listeners are registered again each session, which is why SyncData
            // saves nothing.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.MapEventEnded.AddNonSerializedListener(this, OnMapEventEnded);
        }
        // call when battle ends used to reset enemy troops if in duel mode
        private void OnMapEventEnded(MapEvent mapEvent)
        {
            // Every map event ending reaches this handler, so the flag and the player's battle keep
            // it from touching unrelated ones.
            if (inDuelSetup && mapEvent.IsPlayerMapEvent)
            {
                if (!duelEnemy.IsPrisoner)
                {
                    // The lord may have left the roster during the battle, so he is added back
                    // first, but only if missing, so he is never counted twice.
                    if (!duelEnemyParty.MemberRoster.Contains(duelEnemy.CharacterObject))
                    {
                        duelEnemyParty.AddElementToMemberRoster(duelEnemy.CharacterObject, 1, true);
                    }
                    // Troops go back only if the lord is free; if he was taken prisoner, the saved
                    // roster is not restored to his party.
                    duelEnemyParty.MemberRoster.Add(duelEnemyRoster);
                }
                if (!Hero.MainHero.IsPrisoner)
                {
                    // The same rule applies to the player: troops are restored only when the main
                    // hero is not a prisoner.
                    MobileParty.MainParty.MemberRoster.Add(duelHeroRoster);
                }
                // Reset  after editing done
                duelEnemy = null;
                duelEnemyParty = null;
                duelEnemyRoster = null;
                duelHeroRoster = null;
                inDuelSetup = false;
            }
        }
        // Used to add dialog options
        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            // Drops a duel left pending by another session.
            inDuelSetup = false;
            AddDialogs(campaignGameStarter);
        }
        public override void SyncData(IDataStore dataStore)
        {
        }
        // Adds Dialog needed
        protected void AddDialogs(CampaignGameStarter starter)
        {
            // Create optiont to duel lord
            starter.AddPlayerLine("trial_by_combat", // ID
                                 "lord_demand", // input_token - ID of dialog state in which this option is offered
                                 "trial_responce", // outputtoken - ID of dialog opened after this dialog options chosen
                                 "I challenge you to a duel.", // this text
                                 new ConversationSentence.OnConditionDelegate(Duel_on_condition), // function that returns if this dialog option will be available
                                 new ConversationSentence.OnConsequenceDelegate(Duel_on_consequence), // function called when this dialog option is chosen
                                 204);


            // This line has higher priority than the refusal line, so it is tried first; if its
            // check fails, the refusal is shown.
            starter.AddDialogLine("trial_by_combat_recipient_2", // ID
                                 "trial_responce", // input_token - ID of dialog to next open when choosen option (id of output previous dialog option)
                                 "lord_attack_verify_commit", // outputtoken - ID of next opened dialog after this dialog option chosen ID
                                 "You dare challenge me?", // text of dialog lord says to player
                                 new ConversationSentence.OnConditionDelegate(Duel_accept_on_condition), // function that returns if this dialog option will be available and prepares the duel
                                 new ConversationSentence.OnConsequenceDelegate(Duel_accept_on_consequence), // function called when this dialog option is chosen
                                 203); // Priority of dialog to open over other dialogs

            starter.AddDialogLine("trial_by_combat_recipient", // ID
                                 "trial_responce", // input_token - ID of dialog to next open when choosen option (id of output previous dialog option)
                                 "lord_pretalk", // outputtoken - ID of next opened dialog after this dialog option chosen ID
                                 "You must be joking.", // text of dialog lord says to player
                                 new ConversationSentence.OnConditionDelegate(Duel_on_condition), // function that returns if this dialog option will be available
                                 new ConversationSentence.OnConsequenceDelegate(Duel_on_consequence), // function called when this dialog option is chosen
                                 202); // Priority of dialog to open over other dialogs
            // fix for issue that caused player to need to reselect commit line to continue dialog
            starter.AddDialogLine("lord_attack_verify_commit_fix", // ID
                                 "lord_attack_verify_commit", // input_token - ID of dialog to next open when choosen option (id of output previous dialog option)
                                 "close_window", // outputtoken - ID of next opened dialog after this dialog option chosen ID
                                 "I accept. You will regret challenging me.", // text of dialog lord says to player
                                 new ConversationSentence.OnConditionDelegate(Duel_on_condition), // function that returns if this dialog option will be available
                                 new ConversationSentence.OnConsequenceDelegate(Duel_on_consequence), // function called when this dialog option is chosen
                                 201);
        }
        /// <summary>
        /// Despite its name, this check also sets up the duel: when it passes, it strips both
        /// parties down to their heroes.
        /// </summary>
        private static bool Duel_accept_on_condition()
        {
            if (MobileParty.ConversationParty == null)
                return false;
            // Check traits of Lord to see if duel can commence
            int valor = Hero.OneToOneConversationHero.GetHeroTraits().Valor;
            int honor = Hero.OneToOneConversationHero.GetHeroTraits().Honor;
            // Other lord parties within 5 units of the conversation party block the duel, leaving
            // the player and the lord's own party out of the count.
            IEnumerable<MobileParty> nearby_parties = MobileParty.FindPartiesAroundPosition(MobileParty.ConversationParty.GetPosition().AsVec2, 5.0f).OrderBy(s => s.GetTrackDistanceToMainAgent()).Where(s => s.IsLordParty && s != MobileParty.MainParty && s != MobileParty.ConversationParty);
            IEnumerable<Settlement> nearby_settlements = Settlement.FindSettlementsAroundPosition(MobileParty.ConversationParty.GetPosition().AsVec2, 5.0f).OrderBy(s => s.GetTrackDistanceToMainAgent()).Where(s => s.IsVillage);
            // Valor and honor of zero still pass, so only negative traits make the lord refuse.
            if (valor >= 0 && honor >= 0 && Hero.OneToOneConversationHero.IsHealthFull() && MobileParty.ConversationParty.Army == null && MobileParty.MainParty.Army == null && nearby_parties.Count() == 0 && nearby_settlements.Count() == 0)
            {
                // A pending duel keeps its saved rosters; only its lord accepts.
                if (inDuelSetup)
                    return duelEnemy == Hero.OneToOneConversationHero;
                duelEnemy = Hero.OneToOneConversationHero;
                inDuelSetup = true;
                duelEnemyParty = MobileParty.ConversationParty;
                // The copy is taken before the Reset below; without it, the lord's troops would be
                // lost for good.
                duelEnemyRoster = new TroopRoster();
                duelEnemyRoster.Add(MobileParty.ConversationParty.MemberRoster);
                // The copy then drops the hero, so that later only his troops are added back.
                duelEnemyRoster.RemoveTroop(duelEnemy.CharacterObject, 1, default(UniqueTroopDescriptor), 0);
                MobileParty.ConversationParty.MemberRoster.Reset();
                // Reset also clears the hero, so he must be added back or the party would have no
                // leader for the fight.
                MobileParty.ConversationParty.AddElementToMemberRoster(duelEnemy.CharacterObject, 1, true);
                // This can never run, because the check above already requires the party not to be
                // in an army.
                if (MobileParty.ConversationParty.Army != null)
                    MobileParty.ConversationParty.Army.DisperseArmy(Army.ArmyDispersionReason.Unknown);
                // The player's party gets the same treatment as the lord's: copy the troops, drop
                // the hero, then leave only the hero in the party.
                duelHeroRoster = new TroopRoster();
                duelHeroRoster.Add(MobileParty.MainParty.MemberRoster);
                duelHeroRoster.RemoveTroop(Hero.MainHero.CharacterObject, 1, default(UniqueTroopDescriptor), 0);
                MobileParty.MainParty.MemberRoster.Reset();
                MobileParty.MainParty.AddElementToMemberRoster(Hero.MainHero.CharacterObject, 1, true);
                return true;
            }
            else
            {
                return false;
            }
        }

        private static void Duel_accept_on_consequence()
        {
        }

        private static bool Duel_on_condition()
        {
            return true;
        }

        private static void Duel_on_consequence()
        {

        }
    }
}
