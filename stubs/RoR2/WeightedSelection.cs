// Stand-in for Risk of Rain 2, not Risk of Rain 2: WeightedSelection<T>, MinionOwnership and DestroyOnTimer.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2 {
public partial class WeightedSelection<T> {
    public partial struct ChoiceInfo { public T value; public float weight; }
    readonly List<ChoiceInfo> choices;
    public WeightedSelection(int capacity = 8) { choices = new(capacity); }
    public int Count => choices.Count;
    public float totalWeight { get; private set; }
    public void AddChoice(T value, float weight) => AddChoice(new ChoiceInfo { value = value, weight = weight });
    public void AddChoice(ChoiceInfo choice) { choices.Add(choice); totalWeight += choice.weight; }
    public ChoiceInfo GetChoice(int i) => choices[i];
    public int EvaluateToChoiceIndex(float normalizedIndex) {
        float at = normalizedIndex * totalWeight;
        for (int i = 0; i < choices.Count; i++) { at -= choices[i].weight; if (at < 0) return i; }
        return choices.Count - 1;
    }
    public T Evaluate(float normalizedIndex) => choices.Count == 0 ? default : choices[EvaluateToChoiceIndex(normalizedIndex)].value;
}
public partial class MinionOwnership : MonoBehaviour {
    public CharacterMaster ownerMaster { get; private set; }
    public void SetOwner(CharacterMaster newOwnerMaster) => ownerMaster = newOwnerMaster;
}
public partial class DestroyOnTimer : MonoBehaviour {
    public float duration;
    float age;
    void FixedUpdate() { if ((age += Time.fixedDeltaTime) >= duration) Destroy(gameObject); }
}
}
