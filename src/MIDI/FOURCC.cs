namespace MIDI {
	/// <summary>
	/// Four-character chunk codes, first character in the highest byte as the chunks are stored.
	/// </summary>
	public static class FOURCC {
		public static uint MAKEFOURCC(char a, char b, char c, char d) {
			return ((uint)a << 24) | ((uint)b << 16) | ((uint)c << 8) | d;
		}
	}
}
