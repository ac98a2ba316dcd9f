/// <summary>
/// Makes sample-playback voices bound to one sheet. Recycling resets a pooled voice, which clears
/// its sheet, so this factory's sheet is attached again afterward.
/// </summary>
public class SingleShotSoundSheetVoiceFactory : IPolySynthVoiceFactory {

	//
	// variables
	//
	
	private ISingleShotSoundSheet _sheet;

	//
	// constructor
	//
	
	public SingleShotSoundSheetVoiceFactory (ISingleShotSoundSheet sheet) {
		_sheet = sheet;
	}

	//
	// public
	//
	
	public IPolySynthVoice create (TimeEventNote evt) {
		return new SingleShotSoundSheetVoice (_sheet);
	}

	public IPolySynthVoice recycle (IPolySynthVoice obj, TimeEventNote evt) {
		obj.reset ();
		(obj as SingleShotSoundSheetVoice).setSheet (_sheet);
		return obj;
	}

}
