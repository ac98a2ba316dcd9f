namespace Peldevio.Audio
{
	/// <summary>
	/// The sound module of a bluetooth smart guitar.
	/// </summary>
	public static class BluetoothSoundModule
	{
		/// <summary>
		/// What the device plays, as stored in the "solnetor_sound" property (the values of SolnetorController.Sound).
		/// </summary>
		public enum FourChordsDeviceConfiguration
		{
			DeviceDisabled = 0,
			DeviceForSong = 2
		}
	}
}
