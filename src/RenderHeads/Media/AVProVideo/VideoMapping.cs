namespace RenderHeads.Media.AVProVideo
{
	/// @brief ステレオ動画で使用する左右のフォーマット
	/// @ingroup AVProVideo
	/// @sa MediaPlayer.m_StereoPacking
	public enum VideoMapping
	{
		// There is no meta data, the user can manually select stereo packing and orientation
		Unknown = 0,
		// There is no meta data, the user can manually select stereo packing and orientation
		Normal,
		// Meta data is set to indicate 360 stereo video using Equi-Rectangular spherical projection will full 360x180 coverage
		EquiRectangular360,
		// Meta data is set to indicate 180 stereo video using Equi-Rectangular spherical projection mapping 90 degree semi-sphere
		EquiRectangular180,
		// Meta data is set to indicate 180 stereo video using CubeMap projection layed out as 3x2
		CubeMap3x2,
	}
}
