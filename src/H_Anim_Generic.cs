/*
 * Moves this object to one tracked joint's position. It reads only messages of a particular type
 * whose label equals the selected joint name. Three numbers are read from the message and set as
 * the local position, with x mirrored. Then world height and depth can be pinned to the
 * grandparent's world position plus a fixed offset.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using IIRC;
using IIRC.Biomechanics;

public class H_Anim_Generic : H_Anim_Mapper
{

    [Space]
    public bool HeightConstraint;
    public float Height;

    [Space]
    public bool DepthConstraint;
    public float Depth;

    private Vector3 lastPosition, lastVelocity;

    public H_Anim_Specification.HAnimJoints HAnimJoint;
    public override void Map(BiomechanicalIRCMessage _biomechanical_IRC_message)
    {
        // The check matches the runtime type's exact name, so derived types with other names are
        // ignored.
        if (_biomechanical_IRC_message.GetType().Name.Equals("IDirectJointController") && _biomechanical_IRC_message.getLabel().Equals(HAnimJoint.ToString()))
        {
            Vector3 position = Parse(_biomechanical_IRC_message.getValue());

            // Positions with any NaN or infinite part are skipped, so the object keeps its last
            // valid position.
            if (!(Single.IsNaN(position.x) || Single.IsNaN(position.y) || Single.IsNaN(position.z))
                && !(Single.IsInfinity(position.x) || Single.IsInfinity(position.y) || Single.IsInfinity(position.z)))
            {
                transform.localPosition = position;
                // Applied after the local position, so the pins replace only world y and z; this
                // needs a parent and a grandparent.
                transform.position = new Vector3(transform.position.x, HeightConstraint ? transform.parent.parent.position.y + Height : transform.position.y, DepthConstraint ? transform.parent.parent.position.z + Depth : transform.position.z);
            }
        }
    }

    public override void GetLabel() { }

    private Vector3 Parse(string IrcMsg)
    {
        string[] tokens = IrcMsg.Split(' ');
        // "0.5 1.2 -0.3" gives (-0.5, 1.2, -0.3); fewer than three tokens throws, and extra tokens
        // are ignored.
        return new Vector3(-System.Convert.ToSingle(tokens[0], CultureInfo.InvariantCulture), System.Convert.ToSingle(tokens[1], CultureInfo.InvariantCulture), System.Convert.ToSingle(tokens[2], CultureInfo.InvariantCulture));
    }
}
