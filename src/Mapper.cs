public interface Mapper
{
	void Map(IIRC.Biomechanics.BiomechanicalIRCMessage _biomechanical_IRC_message);

	void GetLabel();
}
