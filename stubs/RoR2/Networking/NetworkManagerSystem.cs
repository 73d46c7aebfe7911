// Stand-in for RoR2.Networking, not it: the game's NetworkManager, which the host's part creates.
namespace RoR2.Networking {
public partial class NetworkManagerSystem : UnityEngine.Networking.NetworkManager {}
}
