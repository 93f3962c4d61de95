/*
 * Links into the store client's overlay for this game.
 */
using Steamworks;

namespace Game.Services.Platform
{
    public static class PlatformSteamUtils
    {
        public static string MakeOverlayLinkForGameWorkshopPage()
        {
            return "steam://url/SteamWorkshopPage/" + SteamUtils.GetAppID().m_AppId;
        }
    }
}
