/*
 * Drives a ragdoll snowboarder built from Unity rigidbodies and configurable joints. The PoseInfo
 * setter picks two of four per-joint limit sets from a 2D input, blends them and writes the result
 * to eleven joints, while Crash widens every limit to one symmetric range and releases the board.
 * Awake records the start position and rotation of the root and each direct child by name. Both
 * Reset overloads restore those, then rebuild the two foot-to-board FixedJoints if the board has
 * none left. TakeSnapshot and SetSnapshot pack and unpack rigidbody state, per-body planar
 * position and z rotation, and an Extra list whose order both must share. A rewind runs
 * RewindStarted, any number of SetSnapshot calls, then RewindEnded, which turns physics back on
 * and reapplies the last snapshot's pose and planar velocities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// A controllable rigidbody character with a snowboard
/// </summary>
public abstract class Yeti : MonoBehaviour, IRewindable
{
    /// <summary>
    /// Type of the crash event handler, which is called when yeti crashes.
    /// </summary>
    /// <param name="yeti">Yeti instance.</param>
    /// <param name="crashingFinishedEventArgs">Event args for crashed event, which contains crash information.</param>
    public delegate void CrashEventHandler(Yeti yeti, CrashEventArgs crashingFinishedEventArgs);

    /// <summary>
    /// An event which gets called when yeti crashes. 
    /// </summary>
    public event CrashEventHandler CrashEvent;

    /// <summary>
    /// Eleven per-joint angle limits for one pose direction; every arithmetic operator works field
    /// by field and returns a new instance, leaving both operands unchanged.
    /// </summary>
    [Serializable]
    public class JointInfo
    {
        /// <summary>
        /// SpineLimit is the rotation limit value for the spine.
        /// </summary>
        public float SpineLimit;

        /// <summary>
        /// LowerLeftArmLimit is the rotation limit value for the lower left arm.
        /// </summary>
        public float LowerLeftArmLimit;

        /// <summary>
        /// UpperLeftArmLimit is the rotation limit value for the upper left arm.
        /// </summary>
        public float UpperLeftArmLimit;

        /// <summary>
        /// LowerRightArmLimit is the rotation limit value for the lower right arm.
        /// </summary>
        public float LowerRightArmLimit;

        /// <summary>
        /// UpperRightArmLimit is the rotation limit value for the upper right arm.
        /// </summary>
        public float UpperRightArmLimit;

        /// <summary>
        /// UpperLeftLegLimit is the rotation limit value for the upper left leg.
        /// </summary>
        public float UpperLeftLegLimit;

        /// <summary>
        /// LowerLeftLegLimit is the rotation limit value for the lower left leg.
        /// </summary>
        public float LowerLeftLegLimit;

        /// <summary>
        /// UpperRightLegLimit is the rotation limit value for the upper right leg.
        /// </summary>
        public float UpperRightLegLimit;

        /// <summary>
        /// LowerRightLegLimit is the rotation limit value for the lower right leg.
        /// </summary>
        public float LowerRightLegLimit;

        /// <summary>
        /// LeftFootLimit is the rotation limit value for the left foot joint.
        /// </summary>
        public float LeftFootLimit;

        /// <summary>
        /// RightFootLimit is the rotation limit value for the right foot joint.
        /// </summary>
        public float RightFootLimit;
        /// <summary>
        /// Returns an independent instance holding the same eleven values.
        /// </summary>
        public JointInfo Clone()
        {
            return new JointInfo
            {
                SpineLimit = SpineLimit,
                LowerLeftArmLimit = LowerLeftArmLimit,
                UpperLeftArmLimit = UpperLeftArmLimit,
                LowerRightArmLimit = LowerRightArmLimit,
                UpperRightArmLimit = UpperRightArmLimit,
                UpperLeftLegLimit = UpperLeftLegLimit,
                LowerLeftLegLimit = LowerLeftLegLimit,
                UpperRightLegLimit = UpperRightLegLimit,
                LowerRightLegLimit = LowerRightLegLimit,
                LeftFootLimit = LeftFootLimit,
                RightFootLimit = RightFootLimit
            };
        }
        /// <summary>
        /// Joins the eleven values with semicols in declaration order, from SpineLimit to
        /// RightFootLimit; each float is formatted with the current culture by the string
        /// concatenation.
        /// </summary>
        public override string ToString()
        {
            return SpineLimit + ";" +
                   LowerLeftArmLimit + ";" +
                   UpperLeftArmLimit + ";" +
                   LowerRightArmLimit + ";" +
                   UpperRightArmLimit + ";" +
                   UpperLeftLegLimit + ";" +
                   LowerLeftLegLimit + ";" +
                   UpperRightLegLimit + ";" +
                   LowerRightLegLimit + ";" +
                   LeftFootLimit + ";" +
                   RightFootLimit;
        }

        /// <summary>
        /// Adds field by field; PoseInfo uses it to combine the horizontal and vertical pose
        /// contributions.
        /// </summary>
        public static JointInfo operator +(JointInfo joint0, JointInfo joint1)
        {
            return new JointInfo
            {
                SpineLimit = joint0.SpineLimit + joint1.SpineLimit,
                LowerLeftArmLimit = joint0.LowerLeftArmLimit + joint1.LowerLeftArmLimit,
                UpperLeftArmLimit = joint0.UpperLeftArmLimit + joint1.UpperLeftArmLimit,
                LowerRightArmLimit = joint0.LowerRightArmLimit + joint1.LowerRightArmLimit,
                UpperRightArmLimit = joint0.UpperRightArmLimit + joint1.UpperRightArmLimit,
                UpperLeftLegLimit = joint0.UpperLeftLegLimit + joint1.UpperLeftLegLimit,
                LowerLeftLegLimit = joint0.LowerLeftLegLimit + joint1.LowerLeftLegLimit,
                UpperRightLegLimit = joint0.UpperRightLegLimit + joint1.UpperRightLegLimit,
                LowerRightLegLimit = joint0.LowerRightLegLimit + joint1.LowerRightLegLimit,
                LeftFootLimit = joint0.LeftFootLimit + joint1.LeftFootLimit,
                RightFootLimit = joint0.RightFootLimit + joint1.RightFootLimit
            };
        }
        /// <summary>
        /// Subtracts joint1 from joint0 field by field.
        /// </summary>
        public static JointInfo operator -(JointInfo joint0, JointInfo joint1)
        {
            return new JointInfo
            {
                SpineLimit = joint0.SpineLimit - joint1.SpineLimit,
                LowerLeftArmLimit = joint0.LowerLeftArmLimit - joint1.LowerLeftArmLimit,
                UpperLeftArmLimit = joint0.UpperLeftArmLimit - joint1.UpperLeftArmLimit,
                LowerRightArmLimit = joint0.LowerRightArmLimit - joint1.LowerRightArmLimit,
                UpperRightArmLimit = joint0.UpperRightArmLimit - joint1.UpperRightArmLimit,
                UpperLeftLegLimit = joint0.UpperLeftLegLimit - joint1.UpperLeftLegLimit,
                LowerLeftLegLimit = joint0.LowerLeftLegLimit - joint1.LowerLeftLegLimit,
                UpperRightLegLimit = joint0.UpperRightLegLimit - joint1.UpperRightLegLimit,
                LowerRightLegLimit = joint0.LowerRightLegLimit - joint1.LowerRightLegLimit,
                LeftFootLimit = joint0.LeftFootLimit - joint1.LeftFootLimit,
                RightFootLimit = joint0.RightFootLimit - joint1.RightFootLimit
            };
        }
        /// <summary>
        /// Float division field by field, so a zero field in joint1 yields infinity or NaN in that
        /// field rather than throwing.
        /// </summary>
        public static JointInfo operator /(JointInfo joint0, JointInfo joint1)
        {
            return new JointInfo
            {
                SpineLimit = joint0.SpineLimit / joint1.SpineLimit,
                LowerLeftArmLimit = joint0.LowerLeftArmLimit / joint1.LowerLeftArmLimit,
                UpperLeftArmLimit = joint0.UpperLeftArmLimit / joint1.UpperLeftArmLimit,
                LowerRightArmLimit = joint0.LowerRightArmLimit / joint1.LowerRightArmLimit,
                UpperRightArmLimit = joint0.UpperRightArmLimit / joint1.UpperRightArmLimit,
                UpperLeftLegLimit = joint0.UpperLeftLegLimit / joint1.UpperLeftLegLimit,
                LowerLeftLegLimit = joint0.LowerLeftLegLimit / joint1.LowerLeftLegLimit,
                UpperRightLegLimit = joint0.UpperRightLegLimit / joint1.UpperRightLegLimit,
                LowerRightLegLimit = joint0.LowerRightLegLimit / joint1.LowerRightLegLimit,
                LeftFootLimit = joint0.LeftFootLimit / joint1.LeftFootLimit,
                RightFootLimit = joint0.RightFootLimit / joint1.RightFootLimit
            };
        }
        /// <summary>
        /// Multiplies matching fields, for example SpineLimit 10 times SpineLimit 0.5 gives 5.
        /// </summary>
        public static JointInfo operator *(JointInfo joint0, JointInfo joint1)
        {
            return new JointInfo
            {
                SpineLimit = joint0.SpineLimit * joint1.SpineLimit,
                LowerLeftArmLimit = joint0.LowerLeftArmLimit * joint1.LowerLeftArmLimit,
                UpperLeftArmLimit = joint0.UpperLeftArmLimit * joint1.UpperLeftArmLimit,
                LowerRightArmLimit = joint0.LowerRightArmLimit * joint1.LowerRightArmLimit,
                UpperRightArmLimit = joint0.UpperRightArmLimit * joint1.UpperRightArmLimit,
                UpperLeftLegLimit = joint0.UpperLeftLegLimit * joint1.UpperLeftLegLimit,
                LowerLeftLegLimit = joint0.LowerLeftLegLimit * joint1.LowerLeftLegLimit,
                UpperRightLegLimit = joint0.UpperRightLegLimit * joint1.UpperRightLegLimit,
                LowerRightLegLimit = joint0.LowerRightLegLimit * joint1.LowerRightLegLimit,
                LeftFootLimit = joint0.LeftFootLimit * joint1.LeftFootLimit,
                RightFootLimit = joint0.RightFootLimit * joint1.RightFootLimit
            };
        }
        /// <summary>
        /// Scales every field by the same factor; PoseInfo uses it for the axis weights and for
        /// BlendScale.
        /// </summary>
        public static JointInfo operator *(JointInfo joint0, float floatValue)
        {
            return new JointInfo
            {
                SpineLimit = joint0.SpineLimit * floatValue,
                LowerLeftArmLimit = joint0.LowerLeftArmLimit * floatValue,
                UpperLeftArmLimit = joint0.UpperLeftArmLimit * floatValue,
                LowerRightArmLimit = joint0.LowerRightArmLimit * floatValue,
                UpperRightArmLimit = joint0.UpperRightArmLimit * floatValue,
                UpperLeftLegLimit = joint0.UpperLeftLegLimit * floatValue,
                LowerLeftLegLimit = joint0.LowerLeftLegLimit * floatValue,
                UpperRightLegLimit = joint0.UpperRightLegLimit * floatValue,
                LowerRightLegLimit = joint0.LowerRightLegLimit * floatValue,
                LeftFootLimit = joint0.LeftFootLimit * floatValue,
                RightFootLimit = joint0.RightFootLimit * floatValue
            };
        }
        /// <summary>
        /// Divides every field by floatValue; a zero divisor gives infinities or NaN, not an
        /// exception.
        /// </summary>
        public static JointInfo operator /(JointInfo joint0, float floatValue)
        {
            return new JointInfo
            {
                SpineLimit = joint0.SpineLimit / floatValue,
                LowerLeftArmLimit = joint0.LowerLeftArmLimit / floatValue,
                UpperLeftArmLimit = joint0.UpperLeftArmLimit / floatValue,
                LowerRightArmLimit = joint0.LowerRightArmLimit / floatValue,
                UpperRightArmLimit = joint0.UpperRightArmLimit / floatValue,
                UpperLeftLegLimit = joint0.UpperLeftLegLimit / floatValue,
                LowerLeftLegLimit = joint0.LowerLeftLegLimit / floatValue,
                UpperRightLegLimit = joint0.UpperRightLegLimit / floatValue,
                LowerRightLegLimit = joint0.LowerRightLegLimit / floatValue,
                LeftFootLimit = joint0.LeftFootLimit / floatValue,
                RightFootLimit = joint0.RightFootLimit / floatValue
            };
        }
    }

    /// <summary>
    /// One side's arm, leg and foot joints; the yeti keeps one instance per side, and both the pose
    /// setter and the crash pose write the angular X limits of all five.
    /// </summary>
    [Serializable]
    public class ConfigJoints
    {
        public ConfigurableJoint LowerArm;
        public ConfigurableJoint UpperArm;
        public ConfigurableJoint UpperLeg;
        public ConfigurableJoint LowerLeg;
        public ConfigurableJoint Foot;
    }

    /// <summary>
    /// Main Rigidbody component.
    /// </summary>
    public Rigidbody MainRigidbody;

    /// <summary>
    /// Left foot Rigidbody component.
    /// </summary>
    public Rigidbody LeftFootRigidbody;

    /// <summary>
    /// The Rigidbody component of right foot.
    /// </summary>
    public Rigidbody RightFootRigidbody;

    /// <summary>
    /// Configurable joint for the spine.
    /// </summary>
    public ConfigurableJoint Spine;

    /// <summary>
    /// The configurable joints of left arm and leg.
    /// </summary>
    public ConfigJoints LeftJoints;

    /// <summary>
    /// The configurable joints of right arm and leg.
    /// </summary>
    public ConfigJoints RightJoints;

    /// <summary>
    /// Limit values for left movements.
    /// </summary>
    public JointInfo LeftJointInfo;

    /// <summary>
    /// Limit values for right movements.
    /// </summary>
    public JointInfo RightJointInfo;

    /// <summary>
    /// Limit values for down movements.
    /// </summary>
    public JointInfo DownJointInfo;

    /// <summary>
    /// Limit values for up movements.
    /// </summary>
    public JointInfo UpJointInfo;

    /// <summary>
    /// Falloff band lowest value.
    /// </summary>
    public float RotationInputMin;

    /// <summary>
    /// Falloff band highest value.
    /// </summary>
    public float RotationInputMax;

    /// <summary>
    /// Max force before a joint breaks.
    /// </summary>
    public float JointBreakForce;

    /// <summary>
    /// Max torque before a joint breaks.
    /// </summary>
    public float JointBreakTorque;

    /// <summary>
    /// Joint limit value for crashed state.
    /// </summary>
    public float CrashJointLimitValue;

    /// <summary>
    /// Pose input after clamping to unit length; only the PoseInfo setter writes it, and it keeps
    /// its old value while crashing.
    /// </summary>
    private Vector2 _poseInfo;
    /// <summary>
    /// Transforms of the bodies in RigidBodies, in the same order, so index i in the snapshot
    /// lerping data refers to the same body in TakeSnapshot and SetSnapshot.
    /// </summary>
    private Transform[] _children;
    private bool _isrelativeForceReversed;
    private bool _localForceIsReversed;
    /// <summary>
    /// Every Renderer under the yeti, collected in Awake and toggled by IsVisible.
    /// </summary>
    private Renderer[] _renderers;

    /// <summary>
    /// Blend value, which will be used to calculate final joint limits for poses.
    /// </summary>
    public float BlendScale = 1.3f;

    /// <summary>
    /// Gets or sets the pose info, which sets yeti's pose.
    /// </summary>
    public Vector2 PoseInfo
    {
        get { return _poseInfo; }
        set
        {
            // Crash limits come from SetCrashPoseInfo; ignoring input here keeps them until
            // IsCrashing is cleared, which is why both Reset overloads clear it before assigning
            // PoseInfo.
            if (IsCrashing)
            {
                return;
            }
            _poseInfo = value;

            // Clamps to unit length so each blend weight stays within 0..1; for example (3, 4)
            // becomes (0.6, 0.8), while (0.6, 0.8) has squared length 1 and is kept as is.
            if (_poseInfo.sqrMagnitude > 1.0f)
            {
                _poseInfo.Normalize();
            }

            // Positive x selects LeftJointInfo, zero or negative x selects RightJointInfo; at x =
            // 0 the choice has no effect because its weight below is zero.
            JointInfo left = _poseInfo.x > 0
                ? LeftJointInfo.Clone()
                : RightJointInfo.Clone();

            // Positive y selects UpJointInfo, zero or negative y selects DownJointInfo, with the
            // same zero-weight rule.
            JointInfo down = _poseInfo.y > 0
                ? UpJointInfo.Clone()
                : DownJointInfo.Clone();

            // Weighted sum of the two chosen sets, scaled by BlendScale. With SpineLimit 10 in
            // LeftJointInfo, 20 in UpJointInfo, pose (0.6, 0.8) and BlendScale 1.3: (10*0.6 +
            // 20*0.8)*1.3 = 28.6.
            JointInfo mixedJointInfo = (left*Mathf.Abs(_poseInfo.x) +
                                        down*Mathf.Abs(_poseInfo.y))*BlendScale;

            // SoftJointLimit is a struct, so each assignment to a joint copies it and later
            // changes to limit.limit leave joints already written unchanged.
            SoftJointLimit limit;

            // For each joint, the same mixed value goes to both the low and the high angular X
            // limit.
            limit = new SoftJointLimit {limit = mixedJointInfo.SpineLimit};
            Spine.lowAngularXLimit = limit;
            Spine.highAngularXLimit = limit;

            limit.limit = mixedJointInfo.LowerLeftArmLimit;
            LeftJoints.LowerArm.lowAngularXLimit = limit;
            LeftJoints.LowerArm.highAngularXLimit = limit;
            limit.limit = mixedJointInfo.UpperLeftArmLimit;
            LeftJoints.UpperArm.lowAngularXLimit = limit;
            LeftJoints.UpperArm.highAngularXLimit = limit;

            limit.limit = mixedJointInfo.LowerRightArmLimit;
            RightJoints.LowerArm.lowAngularXLimit = limit;
            RightJoints.LowerArm.highAngularXLimit = limit;
            limit.limit = mixedJointInfo.UpperRightArmLimit;
            RightJoints.UpperArm.lowAngularXLimit = limit;
            RightJoints.UpperArm.highAngularXLimit = limit;

            limit.limit = mixedJointInfo.UpperLeftLegLimit;
            LeftJoints.UpperLeg.lowAngularXLimit = limit;
            LeftJoints.UpperLeg.highAngularXLimit = limit;
            limit.limit = mixedJointInfo.LowerLeftLegLimit;
            LeftJoints.LowerLeg.lowAngularXLimit = limit;
            LeftJoints.LowerLeg.highAngularXLimit = limit;

            limit.limit = mixedJointInfo.UpperRightLegLimit;
            RightJoints.UpperLeg.lowAngularXLimit = limit;
            RightJoints.UpperLeg.highAngularXLimit = limit;
            limit.limit = mixedJointInfo.LowerRightLegLimit;
            RightJoints.LowerLeg.lowAngularXLimit = limit;
            RightJoints.LowerLeg.highAngularXLimit = limit;

            limit.limit = mixedJointInfo.LeftFootLimit;
            LeftJoints.Foot.lowAngularXLimit = limit;
            LeftJoints.Foot.highAngularXLimit = limit;
            limit.limit = mixedJointInfo.RightFootLimit;
            RightJoints.Foot.lowAngularXLimit = limit;
            RightJoints.Foot.highAngularXLimit = limit;
        }
    }
    /// <summary>
    /// Set only by Crash and cleared by both Reset overloads; while true, PoseInfo ignores new
    /// values and SetVelocity leaves snowboard-tagged bodies alone.
    /// </summary>
    public bool IsCrashing { get; private set; }
    public YetiSnowboard Snowboard { get; private set; }
    public Transform Transform { get; private set; }
    public bool LoggingEnabled { get; protected set; }
    public bool WillRecordContinuously { get; private set; }
    /// <summary>
    /// Snapshot last passed to SetSnapshot, or taken in RewindStarted; RewindEnded restores pose
    /// and velocities from it.
    /// </summary>
    protected ObjectSnapshot LastRewindedSnapshot { get; private set; }
    /// <summary>
    /// All rigidbodies under the yeti, including nested ones, found in Awake; TakeSnapshot,
    /// RewindEnded and the force and velocity helpers all rely on this order.
    /// </summary>
    public Rigidbody[] RigidBodies { get; protected set; }
    /// <summary>
    /// Z position of the root at Awake; SetSnapshot puts every restored body at this depth so
    /// motion stays on one plane.
    /// </summary>
    protected float StartZPosition { get; set; }
    /// <summary>
    /// Start position and rotation keyed by GameObject name for the root and its direct children,
    /// filled once in Awake and read by both Reset overloads.
    /// </summary>
    private readonly Dictionary<string, KeyValuePair<Vector3, Quaternion>> _startTransforms = new Dictionary<string, KeyValuePair<Vector3, Quaternion>>();
    /// <summary>
    /// Last computed facing; the getter only changes it when horizontal speed is high enough.
    /// </summary>
    private bool _facingRight = true;
    public bool FacingRight
    {
        get
        {
            // Without a main body there is no velocity to judge, so the cached value is returned.
            if (MainRigidbody == null)
            {
                return _facingRight;
            }

            // Only a horizontal speed above 4 changes the facing, so slow movement keeps the
            // previous direction; velocity x of -5 gives false, while 2 keeps whatever was stored
            // last.
            if (Mathf.Abs(MainRigidbody.velocity.x) > 4.0f)
            {
                _facingRight = MainRigidbody.velocity.x > 4.0f;

                // A z rotation strictly between 90 and 270 means the yeti is turned over, so the
                // direction is inverted; velocity x of -5 with z rotation 180 therefore gives
                // true.
                var zRot = Transform.rotation.eulerAngles.z;
                if (zRot > 90f && zRot < 270f)
                {
                    _facingRight = !_facingRight;
                }
            }

            return _facingRight;
        }
        protected set { _facingRight = value; }
    }

    private bool _isVisible = true;

    public bool IsVisible
    {
        get { return _isVisible; }
        set
        {
            // Skips the renderer loop when the value does not change.
            if (_isVisible == value)
            {
                return;
            }

            _isVisible = value;
            foreach (var yetirenderer in _renderers)
            {
                yetirenderer.enabled = value;
            }
        }
    }

    public float EquipmentBreakForce { get; protected set; }

    public YetiAppearanceManager AppearanceManager { get; protected set; }

    /// <summary>
    /// Calls subscribers of crashing event.
    /// </summary>
    /// <param name="crashEventArgs">Crash event args contains the crashing information.</param>
    private void OnCrash(CrashEventArgs crashEventArgs)
    {
        // Copying the delegate to a local before the null check means a handler removed between
        // the check and the call cannot cause a null invocation.
        var crashEvent = CrashEvent;
        if (crashEvent != null)
            crashEvent(this, crashEventArgs);
    }

    /// <summary>
    /// Drops event subscribers and the cached arrays when the object is destroyed.
    /// </summary>
    public virtual void OnDestroy()
    {
        CrashEvent = null;
        RigidBodies = null;
        _children = null;
        _renderers = null;
    }

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    public virtual void Awake()
    {
        WillRecordContinuously = true;
        RigidBodies = GetComponentsInChildren<Rigidbody>();
        // Built from RigidBodies, so _children[i] is always the transform of RigidBodies[i].
        _children = RigidBodies.Select(body => body.transform).ToArray();
        Transform = transform;
        // Dictionary.Add throws on a repeated key, so the root and its direct children must all
        // have distinct names.
        _startTransforms.Add(name, new KeyValuePair<Vector3, Quaternion>(Transform.position, Transform.rotation));

        // Only direct children are recorded; Reset restores just these, and deeper transforms move
        // with their parents.
        for (int i = 0; i < Transform.childCount; i++)
        {
            var childTransform = Transform.GetChild(i).transform;
            _startTransforms.Add(childTransform.name, new KeyValuePair<Vector3, Quaternion>(childTransform.position, childTransform.rotation));
        }

        // Later code uses Snowboard without a null check, so a missing board is only logged here
        // and Reset, Crash and StopPhysics would then fail.
        Snowboard = GetComponentInChildren<YetiSnowboard>();
        if (Snowboard == null)
        {
            Debug.LogError("Could not find the snowboard in children.", gameObject);
        }

        _renderers = GetComponentsInChildren<Renderer>();

        LoggingEnabled = true;
        // Recorded for SetSnapshot, which pins restored bodies to this depth.
        StartZPosition = Transform.position.z;
    }

    /// <summary>
    /// Resets the yeti.
    /// </summary>
    /// <param name="position">Position, where the yeti will be set.</param>
    /// <param name="rotation">Rotation, which will be applied to the yeti.</param>
    public virtual void Reset(Vector3 position, Quaternion rotation)
    {
        // Every body becomes dynamic again, undoing Freeze or a rewind's kinematic state.
        foreach (var body in RigidBodies)
        {
            body.isKinematic = false;
        }

        // The start pose is restored first so child world positions below match the layout
        // recorded in Awake; the target position and rotation are applied last and carry the
        // children with the root.
        Transform.position = _startTransforms[name].Key;
        Transform.rotation = _startTransforms[name].Value;

        // Puts the board back under the root before its motion is cleared, in case it was moved
        // elsewhere in the hierarchy.
        Snowboard.transform.parent = Transform;
        Snowboard.Rigidbody.velocity = Vector3.zero;
        Snowboard.Rigidbody.angularVelocity = Vector3.zero;

        for (int i = 0; i < Transform.childCount; i++)
        {
            var child = Transform.GetChild(i).transform;
            child.position = _startTransforms[child.name].Key;
            child.rotation = _startTransforms[child.name].Value;
        }

        // Unity removes a joint once its break force or torque is exceeded, so this rebuilds both
        // foot bindings; if any FixedJoint is still on the board, none is added.
        if (Snowboard.GetComponent<FixedJoint>() == null)
        {
            GameObject snowboard = Snowboard.gameObject;

            FixedJoint left = snowboard.AddComponent<FixedJoint>();
            FixedJoint right = snowboard.AddComponent<FixedJoint>();

            // Both bindings share the configured break force and torque, so either foot can tear
            // free under load.
            left.breakForce = JointBreakForce;
            left.breakTorque = JointBreakTorque;
            left.connectedBody = LeftFootRigidbody;

            right.breakForce = JointBreakForce;
            right.breakTorque = JointBreakTorque;
            right.connectedBody = RightFootRigidbody;

            // Hands the new joints to the board as its current bindings.
            Snowboard.SnowboardBindingLeft = left;
            Snowboard.SnowboardBindingRight = right;
        }

        Transform.position = position;
        Transform.rotation = rotation;
        // IsCrashing is cleared before PoseInfo is assigned because the setter ignores input while
        // crashing; a zero pose gives zero blend weights, so every joint limit becomes 0.
        IsCrashing = false;
        PoseInfo = Vector2.zero;
    }

    public virtual void Reset(ObjectSnapshot snapshot)
    {
        // A null snapshot leaves the yeti untouched.
        if (snapshot == null)
            return;

        // Unlike the other overload, this one neither makes bodies dynamic nor moves the root to a
        // new place; SetSnapshot writes body positions after this call returns.
        Transform.position = _startTransforms[name].Key;
        Transform.rotation = _startTransforms[name].Value;

        Snowboard.transform.parent = Transform;
        // Velocity is only cleared on a dynamic board body; during a rewind RewindStarted has made
        // every body in RigidBodies kinematic.
        if (!Snowboard.Rigidbody.isKinematic)
        {
            Snowboard.Rigidbody.velocity = Vector3.zero;
            Snowboard.Rigidbody.angularVelocity = Vector3.zero;
        }

        for (int i = 0; i < Transform.childCount; i++)
        {
            var child = Transform.GetChild(i).transform;
            child.position = _startTransforms[child.name].Key;
            child.rotation = _startTransforms[child.name].Value;
        }

        if (Snowboard.GetComponent<FixedJoint>() == null)
        {
            GameObject snowboard = Snowboard.gameObject;

            FixedJoint left = snowboard.AddComponent<FixedJoint>();
            FixedJoint right = snowboard.AddComponent<FixedJoint>();

            left.breakForce = JointBreakForce;
            left.breakTorque = JointBreakTorque;
            left.connectedBody = LeftFootRigidbody;

            right.breakForce = JointBreakForce;
            right.breakTorque = JointBreakTorque;
            right.connectedBody = RightFootRigidbody;

            Snowboard.SnowboardBindingLeft = left;
            Snowboard.SnowboardBindingRight = right;
        }

        // Cleared before PoseInfo is restored so the setter accepts it; a snapshot without pose
        // data leaves the joint limits as they are.
        IsCrashing = false;

        if (snapshot.PoseInfo != null)
        {
            PoseInfo = snapshot.PoseInfo.Value;
        }
    }

    /// <summary>
    /// Crash this instance.
    /// </summary>
    public virtual void Crash()
    {
        // A second call while already crashing does nothing, so the event and the recorder are
        // reached once per crash.
        if (IsCrashing)
        {
            return;
        }

        // Set before the snapshot so its Extra[0] records the crashed state, and before
        // SetCrashPoseInfo so PoseInfo can no longer overwrite the crash limits.
        IsCrashing = true;

        // Subscribers receive the state at the moment of the crash, before the board is released
        // and the limits widened.
        var crashSnapshot = TakeSnapshot();
        OnCrash(new CrashEventArgs(crashSnapshot));

        MainRigidbody.angularDrag = 0.05f;

        Snowboard.ReleaseBoard();
        SetCrashPoseInfo();

        // Passes this yeti to the level manager's recorder after the board release and crash
        // limits, in addition to the snapshot sent to CrashEvent subscribers.
        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
    }

    /// <summary>
    /// Gives all eleven joints the same symmetric angular X range from -CrashJointLimitValue to
    /// +CrashJointLimitValue; with a value of 45 every joint may swing between -45 and 45. The
    /// limits stay until a Reset, because PoseInfo ignores input while crashing.
    /// </summary>
    private void SetCrashPoseInfo()
    {
        SoftJointLimit lowLimit;
        SoftJointLimit highLimit;
        lowLimit = new SoftJointLimit();
        highLimit = new SoftJointLimit();
        lowLimit.limit = -CrashJointLimitValue;
        highLimit.limit = CrashJointLimitValue;

        Spine.lowAngularXLimit = lowLimit;
        Spine.highAngularXLimit = highLimit;

        LeftJoints.LowerArm.lowAngularXLimit = lowLimit;
        LeftJoints.LowerArm.highAngularXLimit = highLimit;
        LeftJoints.UpperArm.lowAngularXLimit = lowLimit;
        LeftJoints.UpperArm.highAngularXLimit = highLimit;

        RightJoints.LowerArm.lowAngularXLimit = lowLimit;
        RightJoints.LowerArm.highAngularXLimit = highLimit;
        RightJoints.UpperArm.lowAngularXLimit = lowLimit;
        RightJoints.UpperArm.highAngularXLimit = highLimit;

        LeftJoints.UpperLeg.lowAngularXLimit = lowLimit;
        LeftJoints.UpperLeg.highAngularXLimit = highLimit;
        LeftJoints.LowerLeg.lowAngularXLimit = lowLimit;
        LeftJoints.LowerLeg.highAngularXLimit = highLimit;

        RightJoints.UpperLeg.lowAngularXLimit = lowLimit;
        RightJoints.UpperLeg.highAngularXLimit = highLimit;
        RightJoints.LowerLeg.lowAngularXLimit = lowLimit;
        RightJoints.LowerLeg.highAngularXLimit = highLimit;

        LeftJoints.Foot.lowAngularXLimit = lowLimit;
        LeftJoints.Foot.highAngularXLimit = highLimit;
        RightJoints.Foot.lowAngularXLimit = lowLimit;
        RightJoints.Foot.highAngularXLimit = highLimit;
    }

    /// <summary>
    /// Sets velocity for yeti rigidbodies.
    /// </summary>
    /// <param name="velocity">Target velocity.</param>
    public void SetVelocity(Vector3 velocity)
    {
        foreach (var body in RigidBodies)
        {
            // After a crash the board keeps its own motion; snowboard bodies are recognised by the
            // Snowboard tag.
            if (IsCrashing && body.tag == "Snowboard")
            {
                continue;
            }

            body.velocity = velocity;
        }
    }
    /// <summary>
    /// Applies the same force to each body with the default force mode, so lighter bodies
    /// accelerate more and the total force on the yeti is force times the body count.
    /// </summary>
    public void AddForce(Vector3 force)
    {
        foreach (var body in RigidBodies)
        {
            body.AddForce(force);
        }
    }

    /// <summary>
    /// Sets relative velocity to yeti rigidbodies.
    /// </summary>
    /// <param name="velocity">Target velocity.</param>
    public void SetRelativeVelocity(Vector3 velocity)
    {
        // TransformDirection rotates the local vector by the root's rotation and ignores scale;
        // every body then gets the same world velocity.
        Vector3 worldVelocity = Transform.TransformDirection(velocity);

        foreach (var body in RigidBodies)
        {
            body.velocity = worldVelocity;
        }
    }

    /// <summary>
    /// Only force.x is used, as a push along the root's right axis. The sign comes from the z of
    /// velocity crossed with up: with up (0, 1, 0), velocity (5, 0, 0) gives z = 5 and the push
    /// goes along +right, while (-5, 0, 0) gives -5 and reverses it. Zero velocity gives z = 0 and
    /// also takes the reversed branch.
    /// </summary>
    public void AddRelativeForce(Vector3 force)
    {
        Vector3 worldForce;

        float z = Vector3.Cross(MainRigidbody.velocity, Transform.up).z;
        if (z > 0.0f)
        {
            worldForce = Transform.right*force.x;
        }
        else
        {
            worldForce = -Transform.right*force.x;
        }

        foreach (var body in RigidBodies)
        {
            body.AddForce(worldForce);
        }
    }

    /// <summary>
    /// Adds relative force to the yeti direction.
    /// </summary>
    /// <param name="force">Relative force.</param>
    public void AddRelativeForceToDirection(Vector3 force)
    {
        // The whole local force is rotated into world space, then flipped when the main body moves
        // toward negative x so it follows the direction of travel; at exactly zero horizontal
        // speed it is not flipped.
        var worldForce = Transform.TransformDirection(force);
        if (MainRigidbody.velocity.x < 0.0f)
        {
            worldForce *= -1.0f;
        }

        foreach (var body in RigidBodies)
        {
            body.AddForce(worldForce);
        }
    }

    /// <summary>
    /// Creates a snapshot that contains the yeti data.
    /// </summary>
    /// <returns>Snapshot which contains yeti data.</returns>
    public virtual ObjectSnapshot TakeSnapshot()
    {
        // Stores the clamped pose and the root transform.
        var snapshot = new ObjectSnapshot(3)
        {
            PoseInfo = PoseInfo,
            Transform = Transform
        };

        // Bodies are added in RigidBodies order, which RewindEnded relies on when it indexes the
        // saved velocities.
        foreach (var rigidbody in RigidBodies)
        {
            snapshot.AddRigidbody(rigidbody);
        }

        // One entry per body transform: x and y hold world position, while z holds the z Euler
        // rotation rather than a position; SetSnapshot unpacks it the same way.
        snapshot.ExtraLerpingValues = new List<Vector3>(_children.Length);
        foreach (var child in _children)
        {
            snapshot.ExtraLerpingValues.Add(new Vector3
            {
                x = child.position.x,
                y = child.position.y,
                z = child.rotation.eulerAngles.z
            });
        }

        // Extra order is fixed: index 0 crashed flag, 1 cached facing, 2 active emotion;
        // SetSnapshot reads these positions, so both must change together.
        snapshot.Extra.Add(IsCrashing);
        // The cached field is stored rather than the FacingRight getter, so taking a snapshot
        // never recalculates facing from velocity.
        snapshot.Extra.Add(_facingRight);
        snapshot.Extra.Add(AppearanceManager.ActiveEmotion);

        return snapshot;
    }

    /// <summary>
    /// Sets snapshot to the yeti.
    /// </summary>
    /// <param name="snapshot">Snapshot which will be applied to the yeti.</param>
    public virtual void SetSnapshot(ObjectSnapshot snapshot)
    {
        try
        {
            // Crash state is synced first: a crashed snapshot triggers Crash, which raises
            // CrashEvent and releases the board, and an uncrashed one runs Reset(snapshot), which
            // restores start transforms before the positions below overwrite them.
            bool isCrashed = (bool)snapshot.Extra[0];
            if (isCrashed && !IsCrashing)
            {
                Crash();
            }
            else if (!isCrashed && IsCrashing)
            {
                Reset(snapshot);
            }

            var lerpingValues = snapshot.ExtraLerpingValues;
            if (lerpingValues != null)
            {
                // Index i maps to _children[i]; a snapshot with more entries than _children
                // throws, which the catch below turns into a log message.
                for (int i = 0; i < lerpingValues.Count(); i++)
                {
                    var lerpingValue = lerpingValues[i];

                    // Position z is replaced by StartZPosition because the stored z is a rotation
                    // angle; x and y come from the snapshot.
                    lerpingValue.z = StartZPosition;
                    _children[i].position = lerpingValue;

                    // Keeps the body's current x and y Euler angles and takes only z from the
                    // snapshot.
                    var rotation = _children[i].rotation.eulerAngles;
                    rotation.z = lerpingValues[i].z;
                    _children[i].rotation = Quaternion.Euler(rotation);
                }
            }

            // Facing and emotion are read last, so a failure earlier in the try skips them.
            _facingRight = (bool)snapshot.Extra[1];
            AppearanceManager.ActiveEmotion = snapshot.Extra[2].ToString();
        }
        catch (Exception)
        {
            // Any exception, such as a wrong type or a missing Extra entry, is logged and the rest
            // of the try is skipped.
            Debug.LogError("Error in Yeti: could not set snapshot, data in snapshot is not correct.", gameObject);
        }

        // Stored even when applying it failed, so RewindEnded uses this snapshot either way.
        LastRewindedSnapshot = snapshot;
    }
    #region IRewindable members
    /// <summary>
    /// RewindStarted is called when rewind is started.
    /// </summary>
    public virtual void RewindStarted()
    {
        // The current state is captured first so RewindEnded has a snapshot even if no SetSnapshot
        // call happens during the rewind.
        LastRewindedSnapshot = TakeSnapshot();
        StopPhysics();

        // After StopPhysics every body is made kinematic so SetSnapshot can place it without the
        // simulation moving it.
        foreach (var body in RigidBodies)
        {
            body.isKinematic = true;
        }
    }

    /// <summary>
    /// RewindEnded is called when rewind is ended.
    /// </summary>
    public virtual void RewindEnded()
    {
        // EnablePhysics makes every body dynamic and turns colliders and gravity back on before
        // the saved motion is applied.
        EnablePhysics();

        // Restores the pose limits; the setter ignores this if the last snapshot left the yeti
        // crashing.
        if (LastRewindedSnapshot.PoseInfo != null)
            PoseInfo = LastRewindedSnapshot.PoseInfo.Value;

        // The loop runs over AngularVelocities and indexes RigidBodies and Velocities with the
        // same i, so all three must follow the order used in TakeSnapshot. Only planar motion is
        // restored: velocity z and angular x and y are set to zero.
        if (LastRewindedSnapshot.Velocities != null && LastRewindedSnapshot.AngularVelocities != null)
        {
            for (int i = 0; i < LastRewindedSnapshot.AngularVelocities.Count; i++)
            {
                if (!RigidBodies[i].isKinematic)
                {
                    RigidBodies[i].velocity = new Vector3(LastRewindedSnapshot.Velocities[i].x, LastRewindedSnapshot.Velocities[i].y, 0.0f);
                    RigidBodies[i].angularVelocity = new Vector3(0.0f, 0.0f, LastRewindedSnapshot.AngularVelocities[i]);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Halts the ragdoll for a rewind: colliders off, dynamic bodies stopped with gravity off, the
    /// main body made kinematic and the board's colliders disabled. EnablePhysics is its
    /// counterpart but does not restore velocities.
    /// </summary>
    public void StopPhysics()
    {
        foreach (Rigidbody body in RigidBodies)
        {
            // Bodies without a collider on their GameObject are skipped here.
            if (body.collider != null)
            {
                body.collider.enabled = false;
            }

            if (!body.isKinematic)
            {
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                body.useGravity = false;
            }
        }

        // When the level manager is a FreeRideManager, the collider on the left lower arm joint's
        // GameObject is turned back on after the loop above disabled it.
        if (GameManager.Instance.LevelManager is FreeRideManager)
        {
            LeftJoints.LowerArm.collider.enabled = true;
        }

        MainRigidbody.useGravity = false;
        MainRigidbody.isKinematic = true;

        // Board colliders are handled separately from the loop over RigidBodies.
        foreach (Collider col in Snowboard.Colliders)
        {
            col.enabled = false;
        }
    }

    /// <summary>
    /// Turns colliders on, makes every body dynamic with gravity and enables the board's colliders;
    /// velocities stay as they are.
    /// </summary>
    public void EnablePhysics()
    {
        foreach (Rigidbody body in RigidBodies)
        {
            if (body.collider != null)
            {
                body.collider.enabled = true;
            }

            body.isKinematic = false;
            body.useGravity = true;
        }

        foreach (Collider col in Snowboard.Colliders)
        {
            col.enabled = true;
        }
    }

    /// <summary>
    /// Makes every body kinematic with its collider off, without touching velocities, gravity or
    /// the board's colliders, unlike StopPhysics.
    /// </summary>
    public void Freeze()
    {
        foreach (var body in RigidBodies)
        {
            if (body.collider != null)
            {
                body.collider.enabled = false;
            }

            body.isKinematic = true;
        }
    }

    /// <summary>
    /// Reverses Freeze: colliders back on and bodies dynamic, with gravity and the board's
    /// colliders left as they were.
    /// </summary>
    public void UnFreeze()
    {
        foreach (var body in RigidBodies)
        {
            if (body.collider != null)
            {
                body.collider.enabled = true;
            }

            body.isKinematic = false;
        }
    }
}
