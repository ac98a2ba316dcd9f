/// <summary>
/// A ring of stereo frames. A processor writes from current on and advances it; as the ring is one
/// block long, advancing by a whole block brings current back to where the block began.
/// </summary>
public class SignalBuffer {

	public readonly Signal[] vector;
	private Signal _current;

	/// <param name="length">Frames in the ring; 0 takes Constants.blockSize.</param>
	public SignalBuffer (int length) {
		if (length <= 0) length = Constants.blockSize;
		vector = new Signal[length];
		for (int i = 0; i < length; i++) {
			vector[i] = new Signal ();
		}
		for (int i = 0; i < length; i++) {
			vector[i].next = vector[(i + 1) % length];
		}
		_current = vector[0];
	}

	public Signal current {
		get {
			return _current;
		}
	}

	/// <summary>
	/// The frame at index, counted around the ring (negative indices count back from the end).
	/// </summary>
	public Signal getSignalAt (int index) {
		index %= vector.Length;
		return vector[index < 0 ? index + vector.Length : index];
	}

	public void advancePointer (int numSignals) {
		for (int i = 0; i < numSignals; i++) {
			_current = _current.next;
		}
	}

	public void zero (int numSignals) {
		Signal s = _current;
		for (int i = 0; i < numSignals; i++) {
			s.l = s.r = 0f;
			s = s.next;
		}
	}

	public void multiply (int numSignals, float factor) {
		Signal s = _current;
		for (int i = 0; i < numSignals; i++) {
			s.l *= factor;
			s.r *= factor;
			s = s.next;
		}
	}

}
