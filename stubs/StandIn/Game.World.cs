// Stand-in for the game's Rewired input, not Rewired: the host's part holding a player's action button (read by Player.GetButton).
namespace StandIn {
public static partial class Game {
    public static void HoldButton(Rewired.Player player, int actionId, bool down) { if (down) player.held.Add(actionId); else player.held.Remove(actionId); }
}
}
