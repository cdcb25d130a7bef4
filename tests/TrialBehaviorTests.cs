/*
 * Checks the duel add-on through the same steps the game takes. Each test loads SubModule into a
 * fresh campaign, registers its behaviors, raises the session launch, and places a player party of
 * 20 troops and a lord party of 30 two apart. Converse walks the dialogue from "lord_demand" like
 * the example host, and AssertParty checks a party's head count, troop count and hero count. The
 * tests cover which games get the behavior, an accepted duel, each obstacle that makes the lord
 * refuse, and how the end of a battle returns troops.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using Xunit;

namespace Duels.Tests
{
    // TrialBehavior keeps its duel in static fields, so every test sits in this one class and none
    // runs in parallel with another.
    public class TrialBehaviorTests
    {
        /// <summary>
        /// Field initializers run in order before the constructor body, so this campaign is Current
        /// before NewParty makes parties that add themselves to it. xUnit builds a new instance for
        /// each test, so each test starts with its own campaign and listeners.
        /// </summary>
        private readonly Campaign campaign = new Campaign();
        private readonly CampaignGameStarter starter = new CampaignGameStarter();
        private readonly CharacterObject recruit = new CharacterObject();
        private readonly Hero player = new Hero();
        private readonly Hero lord = new Hero();
        private readonly MobileParty playerParty;
        private readonly MobileParty lordParty;

        // Loads the add-on as the game does, with a lord of 30 troops 2 away from the player's 20.
        public TrialBehaviorTests()
        {
            new SubModule().OnGameStart(new Game { GameType = campaign }, starter);
            foreach (CampaignBehaviorBase behavior in starter.CampaignBehaviors)
            {
                behavior.RegisterEvents();
            }
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
            playerParty = NewParty(player, 20, new Vec2(0f, 0f));
            lordParty = NewParty(lord, 30, new Vec2(2f, 0f));
            lordParty.IsLordParty = true;
            campaign.MainHero = player;
            campaign.MainParty = playerParty;
            campaign.ConversationHero = lord;
            campaign.ConversationParty = lordParty;
        }

        private MobileParty NewParty(Hero hero, int troops, Vec2 position)
        {
            var party = new MobileParty { Position = position };
            party.AddElementToMemberRoster(hero.CharacterObject, 1, true);
            party.AddElementToMemberRoster(recruit, troops, false);
            return party;
        }

        // Runs the conversation from "lord_demand" as the game does; returns the lines and the end token.
        private (List<string> Lines, string Token) Converse()
        {
            var lines = new List<string>();
            string token = "lord_demand";
            while (token != "close_window" && token != "lord_pretalk")
            {
                ConversationSentence line = starter.ChooseLine(token);
                lines.Add(line.Text);
                line.Consequence?.Invoke();
                token = line.OutputToken;
            }
            return (lines, token);
        }

        private void AssertParty(MobileParty party, Hero hero, int men, int troops)
        {
            Assert.Equal(men, party.MemberRoster.TotalManCount);
            Assert.Equal(troops, party.MemberRoster.GetTroopCount(recruit));
            // The hero is expected once whenever men exceed troops: 21 men with 20 troops, or 1
            // man with 0 troops, both mean the hero is present.
            Assert.Equal(men > troops ? 1 : 0, party.MemberRoster.GetTroopCount(hero.CharacterObject));
        }

        [Fact]
        public void CampaignGameGetsOneTrialBehaviorAndOtherGamesNone()
        {
            Assert.IsType<TrialBehavior>(Assert.Single(starter.CampaignBehaviors));

            var otherStarter = new CampaignGameStarter();
            new SubModule().OnGameStart(new Game { GameType = new GameType() }, otherStarter);
            // A game whose type is not a Campaign gets no behaviors.
            Assert.Empty(otherStarter.CampaignBehaviors);
        }

        // Valor and honor are both zero here: the edge that Duel_accept_on_condition's comment names.
        [Fact]
        public void AcceptedDuelLeavesEachPartyWithItsHeroAlone()
        {
            var (lines, token) = Converse();

            Assert.Equal(new[] { "I challenge you to a duel.", "You dare challenge me?", "I accept. You will regret challenging me." }, lines);
            Assert.Equal("close_window", token);
            AssertParty(playerParty, player, 1, 0);
            AssertParty(lordParty, lord, 1, 0);
        }

        [Theory]
        [InlineData("negative valor")]
        [InlineData("negative honor")]
        [InlineData("lord hurt")]
        [InlineData("lord's party in an army")]
        [InlineData("main party in an army")]
        [InlineData("lord party within 5")]
        [InlineData("village within 5")]
        [InlineData("lord leads no party")]
        public void LordRefusesAndBothPartiesStayWhole(string obstacle)
        {
            switch (obstacle)
            {
                case "negative valor": lord.Traits.Valor = -1; break;
                case "negative honor": lord.Traits.Honor = -1; break;
                // One hit point below the maximum of 100 makes IsHealthFull false.
                case "lord hurt": lord.HitPoints = 99; break;
                case "lord's party in an army": lordParty.Army = new Army(); break;
                case "main party in an army": playerParty.Army = new Army(); break;
                // The bare constructor calls matter: a new party or settlement adds itself to the
                // current campaign's lists, which the area searches read. The extra lord party at
                // (6,0) is 4 from the lord's party and 6 from the player's. The village at (2,4)
                // is 4 from the lord's party and about 4.47 from the player's.
                case "lord party within 5": new MobileParty { Position = new Vec2(6f, 0f), IsLordParty = true }; break;
                case "village within 5": new Settlement { Position = new Vec2(2f, 4f), IsVillage = true }; break;
                // With no conversation party, MobileParty.ConversationParty returns null.
                case "lord leads no party": campaign.ConversationParty = null; break;
            }

            var (lines, token) = Converse();

            // Every obstacle gives the same refusal and ends at lord_pretalk with both rosters
            // untouched.
            Assert.Equal(new[] { "I challenge you to a duel.", "You must be joking." }, lines);
            Assert.Equal("lord_pretalk", token);
            AssertParty(playerParty, player, 21, 20);
            AssertParty(lordParty, lord, 31, 30);
        }

        [Fact]
        public void BattleEndGivesEachPartyItsTroopsBackOnce()
        {
            Converse();

            // A map event that is not the player's leaves the roster as the duel left it.
            CampaignEvents.MapEventEnded.Invoke(new MapEvent());
            AssertParty(playerParty, player, 1, 0);

            CampaignEvents.MapEventEnded.Invoke(new MapEvent { IsPlayerMapEvent = true });
            AssertParty(playerParty, player, 21, 20);
            AssertParty(lordParty, lord, 31, 30);

            // Raising the end again must not add the troops a second time.
            CampaignEvents.MapEventEnded.Invoke(new MapEvent { IsPlayerMapEvent = true });
            AssertParty(playerParty, player, 21, 20);
            AssertParty(lordParty, lord, 31, 30);
        }

        [Theory]
        [InlineData("lord taken prisoner", 21, 20, 1, 0)]
        [InlineData("main hero taken prisoner", 1, 0, 31, 30)]
        [InlineData("lord gone from his roster", 21, 20, 31, 30)]
        [InlineData("challenged again", 21, 20, 31, 30)]
        public void BattleEndRules(string outcome, int playerMen, int playerTroops, int lordMen, int lordTroops)
        {
            Converse();
            switch (outcome)
            {
                case "lord taken prisoner": lord.IsPrisoner = true; break;
                case "main hero taken prisoner": player.IsPrisoner = true; break;
                // Even with the lord's roster emptied, the expected end state is 31 men with the
                // lord counted once.
                case "lord gone from his roster": lordParty.MemberRoster.Reset(); break;
                // A second conversation after the first duel must still leave each party with its
                // original troops, neither lost nor doubled.
                case "challenged again": Converse(); break;
            }

            CampaignEvents.MapEventEnded.Invoke(new MapEvent { IsPlayerMapEvent = true });

            AssertParty(playerParty, player, playerMen, playerTroops);
            AssertParty(lordParty, lord, lordMen, lordTroops);
        }
    }
}
