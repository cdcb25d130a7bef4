/*
 * Adds the duel behavior to campaign games only, so its dialog lines and post-battle roster
 * restoration never run in other game types.
 */
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace Duels
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarter)
        {
            if (game.GameType is Campaign && gameStarter is CampaignGameStarter campaignGameStarter)
            {
                campaignGameStarter.CampaignBehaviors.Add(new TrialBehavior());
            }
        }
    }

}
