/// <summary>
/// Bones of the basement monster rig, named as their GameObjects so a bone name can be parsed into
/// a value. The value is the index into BasementMonsterBoneHookup.boneArray; none means "not set".
/// </summary>
public enum BoneHookupEnum
{
	none,
	m_main02_JNT,
	m_jawRoot_JNT,
	m_face_GEO
}
