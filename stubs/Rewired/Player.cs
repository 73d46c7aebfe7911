// Stand-in for Rewired, not Rewired: Player, whose action buttons the host's part holds (StandIn.Game.HoldButton).
using System.Collections.Generic;

namespace Rewired {
public partial class Player {
    public int id;
    internal readonly HashSet<int> held = new();
    public bool GetButton(int actionId) => held.Contains(actionId);
}
}
