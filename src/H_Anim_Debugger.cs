/*
 * A mapper whose Map and GetLabel do nothing, so it ignores every message.
 */
using UnityEngine;

public class H_Anim_Debugger : H_Anim_Mapper
{
	public override void Map(IIRC.Biomechanics.BiomechanicalIRCMessage _biomechanical_IRC_message)
	{
		
	}

	public override void GetLabel() {  }
}
