// Stand-in for Risk of Rain 2, not Risk of Rain 2: BullseyeSearch, a search over the live bodies' hurt boxes by team, distance and angle.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2 {
public partial class BullseyeSearch {
    public enum SortMode { None, Distance, Angle, DistanceAndAngle }
    public Vector3 searchOrigin, searchDirection;
    public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180;
    public TeamMask teamMaskFilter = TeamMask.all;
    /// <summary>
    /// This stub never reads filterByLoS, so no line-of-sight check is made, unlike the game's
    /// search, which can drop targets hidden behind terrain.
    /// </summary>
    public bool filterByLoS = true;
    public SortMode sortMode = SortMode.Distance;
    List<(HurtBox box, float distance, float angle)> candidates = new();
    public void RefreshCandidates() {
        candidates = new();
        foreach (var body in CharacterBody.readOnlyInstancesList) {
            var box = body ? body.mainHurtBox : null;
            if (!box || !box.gameObject.activeInHierarchy || !body.healthComponent || !body.healthComponent.alive || !teamMaskFilter.HasTeam(box.teamIndex)) continue;
            var to = box.transform.position - searchOrigin; float d = to.magnitude;
            float angle = searchDirection == Vector3.zero || d <= 0 ? 0 : Vector3.Angle(searchDirection, to);
            if (d <= maxDistanceFilter && angle <= maxAngleFilter) candidates.Add((box, d, angle));
        }
        candidates = (sortMode == SortMode.Distance ? candidates.OrderBy(c => c.distance) : sortMode == SortMode.Angle ? candidates.OrderBy(c => c.angle)
            : sortMode == SortMode.DistanceAndAngle ? candidates.OrderBy(c => c.distance * (1 + c.angle / 180)) : candidates.AsEnumerable()).ToList();
    }
    public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(c => !c.box || c.box.healthComponent && c.box.healthComponent.gameObject == gameObject);
    public IEnumerable<HurtBox> GetResults() {
        On.RoR2.BullseyeSearch.orig_GetResults f = s => s.candidates.Select(c => c.box).Where(b => b).ToList();
        foreach (var h in On.RoR2.BullseyeSearch.getResults) { var next = f; var hook = h; f = s => hook(next, s); }
        return f(this);
    }
}
}
