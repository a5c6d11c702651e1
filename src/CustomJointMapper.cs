/*
 * Keeps the latest position of one named joint from incoming biomechanical messages in kposition,
 * which Equilibrium reads every frame.
 */
using System.Globalization;
using UnityEngine;
using IIRC.Biomechanics;

public class CustomJointMapper : H_Anim_Mapper
{
    public string CustomLabel;

    public Vector3 kposition;

    public override void Map(BiomechanicalIRCMessage _biomechanical_IRC_message)
    {
        if (_biomechanical_IRC_message.GetType().Name.Equals("IDirectJointController"))
        {
            IDirectJointController ij = (IDirectJointController)_biomechanical_IRC_message;

            if (ij.joint_name.Equals(this.CustomLabel))
            {
                kposition = Parse(_biomechanical_IRC_message.getValue());
            }
        }
    }

    public override void GetLabel()
    {
    }

    Vector3 Parse(string IrcMsg)
    {
        // Expects three space-separated numbers and negates x, so "1.5 2 3" becomes (-1.5, 2, 3);
        // fewer than three parts throws.
        string[] mm = IrcMsg.Split(' ');

        return (new Vector3(-System.Convert.ToSingle(mm[0], CultureInfo.InvariantCulture), System.Convert.ToSingle(mm[1], CultureInfo.InvariantCulture), System.Convert.ToSingle(mm[2], CultureInfo.InvariantCulture)));
    }
}
