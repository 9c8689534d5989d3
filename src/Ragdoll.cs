/*
 * Physics ragdoll that takes over a character's pose. Bind copies the world position and rotation
 * of each animated bone onto the matching ragdoll bone. SetForce then launches every rigidbody
 * with the same linear and angular velocity. In the editor, Reset fills the rigidbody list and the
 * bone references by matching child objects by name.
 */
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    public new Rigidbody[] rigidBodies;
    public Pawn.Bones bones = new Pawn.Bones();


    /// <summary>
    /// Only these twelve bones are copied; feet and hands keep the pose of the ragdoll's own
    /// hierarchy. Every one of them must be assigned in both sets, or reading its position throws.
    /// </summary>
    public void Bind (Pawn.Bones targetBones)
    {
        BindTransform(targetBones.pelvis, bones.pelvis);
        BindTransform(targetBones.belly, bones.belly);
        BindTransform(targetBones.chest, bones.chest);
        BindTransform(targetBones.head, bones.head);
        BindTransform(targetBones.armR, bones.armR);
        BindTransform(targetBones.foreArmR, bones.foreArmR);
        BindTransform(targetBones.armL, bones.armL);
        BindTransform(targetBones.foreArmL, bones.foreArmL);
        BindTransform(targetBones.thighL, bones.thighL);
        BindTransform(targetBones.legL, bones.legL);
        BindTransform(targetBones.thighR, bones.thighR);
        BindTransform(targetBones.legR, bones.legR);
    }

    /// <summary>
    /// World-space values are copied, so the result does not depend on how the two hierarchies are
    /// parented.
    /// </summary>
    void BindTransform (Transform from, Transform target)
    {
        target.position = from.position;
        target.rotation = from.rotation;
    }

    public void SetForce(Vector3 velocity, Vector3 angularVelocity)
    {
        foreach (Rigidbody r in rigidBodies)
        {
            // Every body gets the same velocity, so the ragdoll starts moving as one piece rather
            // than pulling apart.
            r.velocity = velocity;
            // Raises Unity's default cap of 7 rad/s, so a requested spin of 20 rad/s is kept
            // instead of being clamped.
            r.maxAngularVelocity = 30; // has to be set before setting angular velocity
            r.angularVelocity = angularVelocity;
        }
    }

    /// <summary>
    /// Runs when the component is added or reset in the editor. It collects every child rigidbody
    /// and assigns bones by exact object name, so a renamed child stays unassigned and, for a
    /// repeated name, the last match found wins.
    /// </summary>
    void Reset()
    {
        rigidBodies = GetComponentsInChildren<Rigidbody>();
        var transforms = GetComponentsInChildren<Transform>();
        foreach (var t in transforms)
        {
            switch (t.gameObject.name)
            {
                case "Base":
                    bones.pelvis = t.transform;
                    break;
                case "Belly":
                    bones.belly = t.transform;
                    break;
                case "Chest":
                    bones.chest = t.transform;
                    break;
                case "Head":
                    bones.head = t.transform;
                    break;
                case "Thigh.R":
                    bones.thighR = t.transform;
                    break;
                case "Thigh.L":
                    bones.thighL = t.transform;
                    break;
                case "Leg.R":
                    bones.legR = t.transform;
                    break;
                case "Leg.L":
                    bones.legL = t.transform;
                    break;
                case "Foot.R":
                    bones.footR = t.transform;
                    break;
                case "Foot.L":
                    bones.footL = t.transform;
                    break;
                case "Arm.R":
                    bones.armR = t.transform;
                    break;
                case "Arm.L":
                    bones.armL = t.transform;
                    break;
                case "Forearm.R":
                    bones.foreArmR = t.transform;
                    break;
                case "Forearm.L":
                    bones.foreArmL = t.transform;
                    break;
                case "Hand.R":
                    bones.handR = t.transform;
                    break;
                case "Hand.L":
                    bones.handL = t.transform;
                    break;
                default:
                    break;
            }
        }
    }
}
