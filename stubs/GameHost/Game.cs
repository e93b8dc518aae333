// Stand-in for the game's assemblies (RoR2 with .Skills, .Projectile, .UI, .Achievements,
// .ContentManagement, .Networking, .Audio, .ExpansionManagement; EntityStates;
// KinematicCharacterController) and R2API: the types and members the mod uses, keeping what is
// set so the code can read it back, with the game's rules where the mod relies on them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public Vector3 TransientPosition => transform.position;
        public Vector3 CharacterUp => transform.up;
        public bool IsGrounded { get; set; }
        /// <summary>
        /// The time is ignored: grounding is cleared once, where the motor would keep the body
        /// ungrounded for that long.
        /// </summary>
        public void ForceUnground(float time = 0.1f) => IsGrounded = false;
        /// <summary>
        /// bypassInterpolation is ignored; the transform moves at once.
        /// </summary>
        public void SetPosition(Vector3 p, bool bypassInterpolation = true) => transform.position = p;
    }
}

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public enum BuffIndex { None = -1 }
    public enum DotController_DotIndex { None = -1, Burn = 1 }
    public enum UnlockableIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum ArtifactIndex { None = -1 }
    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard }
    public enum SkinIndex { None = -1 }
    public enum SurvivorIndex { None = -1 }

    [Flags]
    public enum DamageType : uint { Generic = 0, Stun1s = 32, BleedOnHit = 1024, IgniteOnHit = 128, BypassArmor = 2, NonLethal = 2048, Silent = 16384, AOE = 1 << 20 }

    public enum DamageSource { None = 0, NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8, Equipment = 16 }

    public enum DamageColorIndex { Default, Bleed, Item, WeakPoint }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;
        public ulong damageTypeExtended;
        public DamageTypeCombo(DamageType type, ulong extended, DamageSource source) { damageType = type; damageTypeExtended = extended; damageSource = source; }
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo(t, 0, DamageSource.None);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) { a.damageType |= b; return a; }
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) { a.damageType |= b.damageType; a.damageTypeExtended |= b.damageTypeExtended; return a; }
        public static bool operator ==(DamageTypeCombo a, DamageTypeCombo b) => a.damageType == b.damageType && a.damageSource == b.damageSource && a.damageTypeExtended == b.damageTypeExtended;
        public static bool operator !=(DamageTypeCombo a, DamageTypeCombo b) => !(a == b);
        public override bool Equals(object o) => o is DamageTypeCombo c && c == this;
        public override int GetHashCode() => (int)damageType;
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Special);
    }

    public struct ProcChainMask { public uint mask; }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex { get; set; } = TeamIndex.Monster;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex { get; set; }
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        /// <summary>
        /// Fixed to every layer here; in the game this mask depends on which layers this one
        /// collides with.
        /// </summary>
        public LayerMask collisionMask => -1;
        public static LayerIndex world => new LayerIndex { intVal = 11 };
        public static LayerIndex entityPrecise => new LayerIndex { intVal = 22 };
        public static LayerIndex defaultLayer => new LayerIndex { intVal = 0 };
        public static LayerIndex projectile => new LayerIndex { intVal = 14 };
        public static LayerIndex noCollision => new LayerIndex { intVal = 4 };
        public static LayerIndex ui => new LayerIndex { intVal = 5 };
        public static LayerIndex transparentFX => new LayerIndex { intVal = 1 };
        public static LayerIndex ragdoll => new LayerIndex { intVal = 16 };
    }
}
