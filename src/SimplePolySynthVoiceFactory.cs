/// <summary>
/// Creates sine voices, and for reuse resets a pooled voice in place; the note itself is applied
/// later by start.
/// </summary>
public class SimplePolySynthVoiceFactory : IPolySynthVoiceFactory {

	public static readonly SimplePolySynthVoiceFactory INSTANCE = new SimplePolySynthVoiceFactory();

	//
	// constructor
	//

	public SimplePolySynthVoiceFactory () {}
		
	//
	// public
	//

	public IPolySynthVoice create (TimeEventNote evt) {
		return new SimplePolySynthVoice ();
	}

	public IPolySynthVoice recycle (IPolySynthVoice obj, TimeEventNote evt) {
		obj.reset ();
		return obj;
	}

}
