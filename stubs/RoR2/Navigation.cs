// Stand-in for Risk of Rain 2, not Risk of Rain 2: RoR2.Navigation (NodeGraph of nodes and one-way links with hull and jump masks, HullMask), HullClassification and SceneInfo.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2 {
public enum HullClassification { Human, Golem, BeetleQueen, Count }
public partial class SceneInfo : MonoBehaviour {
    public static SceneInfo instance { get; private set; }
    public Navigation.NodeGraph groundNodes;
    void OnEnable() => instance = this;
    void OnDisable() { if (instance == this) instance = null; }
}
}
namespace RoR2.Navigation {
[System.Flags] public enum HullMask { None = 0, Human = 1, Golem = 2, BeetleQueen = 4 }
public partial class NodeGraph : ScriptableObject {
    public partial struct NodeIndex : System.IEquatable<NodeIndex> {
        public int nodeIndex;
        public NodeIndex(int nodeIndex) { this.nodeIndex = nodeIndex; }
        public static readonly NodeIndex invalid = new(-1);
        public bool Equals(NodeIndex other) => nodeIndex == other.nodeIndex;
        public override bool Equals(object obj) => obj is NodeIndex n && Equals(n);
        public override int GetHashCode() => nodeIndex;
        public static bool operator ==(NodeIndex a, NodeIndex b) => a.nodeIndex == b.nodeIndex;
        public static bool operator !=(NodeIndex a, NodeIndex b) => a.nodeIndex != b.nodeIndex;
    }
    public partial struct LinkIndex : System.IEquatable<LinkIndex> {
        public int linkIndex;
        public static readonly LinkIndex invalid = new() { linkIndex = -1 };
        public bool Equals(LinkIndex other) => linkIndex == other.linkIndex;
        public override bool Equals(object obj) => obj is LinkIndex l && Equals(l);
        public override int GetHashCode() => linkIndex;
        public static bool operator ==(LinkIndex a, LinkIndex b) => a.linkIndex == b.linkIndex;
        public static bool operator !=(LinkIndex a, LinkIndex b) => a.linkIndex != b.linkIndex;
    }
    internal readonly List<Vector3> nodes = new();
    internal readonly List<(int start, int end, HullMask hulls, HullMask jump)> links = new();
    internal NodeIndex AddNode(Vector3 position) { nodes.Add(position); return new(nodes.Count - 1); }
    internal void AddLink(NodeIndex start, NodeIndex end, HullMask hulls, HullMask jump = HullMask.None) => links.Add((start.nodeIndex, end.nodeIndex, hulls, jump));
    static HullMask Mask(HullClassification hull) => (HullMask)(1 << (int)hull);
    bool Valid(LinkIndex l) => l.linkIndex >= 0 && l.linkIndex < links.Count;
    public NodeIndex FindClosestNode(Vector3 position, HullClassification hullClassification, float maxDistance = float.PositiveInfinity) {
        var best = NodeIndex.invalid; float bestSqr = maxDistance * maxDistance;
        for (int i = 0; i < nodes.Count; i++) { float d = (nodes[i] - position).sqrMagnitude; if (d <= bestSqr && links.Exists(l => l.start == i && (l.hulls & Mask(hullClassification)) != 0)) { bestSqr = d; best = new(i); } }
        return best;
    }
    public bool GetNodePosition(NodeIndex nodeIndex, out Vector3 position) {
        bool ok = nodeIndex.nodeIndex >= 0 && nodeIndex.nodeIndex < nodes.Count;
        position = ok ? nodes[nodeIndex.nodeIndex] : Vector3.zero; return ok;
    }
    /// <summary>
    /// Every link that starts at the node counts as active in this stub, which has no gates,
    /// whereas the game leaves out links closed by a shut gate.
    /// </summary>
    public LinkIndex[] GetActiveNodeLinks(NodeIndex nodeIndex) {
        var result = new List<LinkIndex>();
        for (int i = 0; i < links.Count; i++) if (links[i].start == nodeIndex.nodeIndex) result.Add(new LinkIndex { linkIndex = i });
        return result.ToArray();
    }
    public bool IsLinkSuitableForHull(LinkIndex linkIndex, HullClassification hullClassification) => Valid(linkIndex) && (links[linkIndex.linkIndex].hulls & Mask(hullClassification)) != 0;
    public NodeIndex GetLinkEndNode(LinkIndex linkIndex) => Valid(linkIndex) ? new(links[linkIndex.linkIndex].end) : NodeIndex.invalid;
    public bool GetLinkNeedsJump(LinkIndex linkIndex, HullMask hullMask) => Valid(linkIndex) && (links[linkIndex.linkIndex].jump & hullMask) != 0;
}
}
