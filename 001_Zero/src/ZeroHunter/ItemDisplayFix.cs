/*
 * Shifts a character model's item display positions by offsets supplied by the caller. Apply works
 * on an instantiated copy of the model's rule set. For each parented-prefab rule, it moves the
 * attach point from its bone's space into model space, asks the delegate for an offset, and
 * converts the shifted point back into bone space. Only at the end is the copy assigned to the
 * model.
 */
using System;
using RoR2;
using UnityEngine;

namespace ZeroHunter
{
    public static class ItemDisplayFix
    {
        public static void Apply(Transform model, Func<string, Vector3, Vector3, Vector3> delta)
        {
            try
            {
                var cm = model.GetComponent<CharacterModel>();
                var cl = model.GetComponent<ChildLocator>();
                // Unity's bool conversion also treats destroyed components as missing, so a model
                // without all three returns unchanged.
                if (!cm || !cm.itemDisplayRuleSet || !cl)
                {
                    return;
                }

                var runtimeRuleSet = global::UnityEngine.Object.Instantiate(cm.itemDisplayRuleSet);
                runtimeRuleSet.name = model.name + "ItemDisplays";
                // The group and rule elements are copied by value, so edited values have to be
                // stored back into these cloned arrays.
                var KeyAssetRuleGroup = (ItemDisplayRuleSet.KeyAssetRuleGroup[])runtimeRuleSet.keyAssetRuleGroups.Clone();
                int changed = 0;
                for (int i = 0; i < KeyAssetRuleGroup.Length; i++)
                {
                    var KeyAssetRuleGroupItem = KeyAssetRuleGroup[i];
                    var rules = KeyAssetRuleGroupItem.displayRuleGroup.rules;
                    if (rules == null)
                    {
                        continue;
                    }

                    rules = (ItemDisplayRule[])rules.Clone();
                    for (int r = 0; r < rules.Length; r++)
                    {
                        var rule = rules[r];
                        if (rule.ruleType != ItemDisplayRuleType.ParentedPrefab || string.IsNullOrEmpty(rule.childName))
                        {
                            continue;
                        }
                        var child = cl.FindChild(rule.childName);
                        if (!child)
                        {
                            continue;
                        }

                        // The delegate receives the rule's attach point and the bone origin, both
                        // in model space.
                        var childPosLocal = model.InverseTransformPoint(child.TransformPoint(rule.localPos));
                        var childPosLocalModelSpace = model.InverseTransformPoint(child.position);
                        var adjustment = delta(rule.childName, childPosLocal, childPosLocalModelSpace);
                        // A zero offset leaves the rule as it is and does not count it.
                        if (adjustment == Vector3.zero)
                        {
                            continue;
                        }

                        // For example, an attach point at (0,1,0) with offset (0,0.1,0) targets
                        // (0,1.1,0) in model space, which is then converted back into bone space.
                        rule.localPos = child.InverseTransformPoint(model.TransformPoint(childPosLocal + adjustment));
                        rules[r] = rule;
                        changed++;
                    }
                    KeyAssetRuleGroupItem.displayRuleGroup.rules = rules;
                    KeyAssetRuleGroup[i] = KeyAssetRuleGroupItem;
                }

                runtimeRuleSet.keyAssetRuleGroups = KeyAssetRuleGroup;
                cm.itemDisplayRuleSet = runtimeRuleSet;
                Debug.Log($"[ItemDisplayFix] {model.name}: {changed} Item-Positionen angepasst.");
            }
            catch (Exception e)
            {
                Debug.LogWarning("[ItemDisplayFix] " + e);
            }
        }
    }
}
