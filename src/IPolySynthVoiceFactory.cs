public interface IPolySynthVoiceFactory {

	IPolySynthVoice create (TimeEventNote evt);

	IPolySynthVoice recycle (IPolySynthVoice obj, TimeEventNote evt);

}
