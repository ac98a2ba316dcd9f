/*
 * Makes synth voices bound to one shared sound sheet: create builds a new voice, while recycle
 * resets a used voice and rebinds it to whatever sheet is current.
 */
using UnityEngine;

public class SoundSheetVoiceFactory : IPolySynthVoiceFactory
{
    private ISoundSheet _sheet;
    public SoundSheetVoiceFactory(ISoundSheet sheet)
    {
        _sheet = sheet;
    }

    public IPolySynthVoice create(TimeEventNote evt) {
        return new SoundSheetVoice(_sheet);
    }

    public IPolySynthVoice recycle(IPolySynthVoice obj, TimeEventNote evt) {
        obj.reset();
        ((SoundSheetVoice)obj).setSheet(this._sheet);
        return obj;
    }

    public ISoundSheet sheet {
        get => _sheet;
        set => _sheet = value;
    }
}
