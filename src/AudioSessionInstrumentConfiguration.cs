/*
 * Describes the lead, guitar, backing and percussion instrument choices of an audio session in two
 * forms behind one interface. One is a plain in-memory holder; the other reads and writes each
 * choice in PlayerProfile on every access. Assign copies all four values from any implementation
 * into another and returns the target, so settings can be snapshotted into memory or copied
 * between saved profiles.
 */
using UnityEngine;

public interface IAudioSessionInstrumentConfiguration
{
    LeadConfiguration LeadConfiguration { get; set; }
    GuitarConfiguration GuitarConfiguration { get; set; }
    BackingConfiguration BackingConfiguration { get; set; }
    PercussionConfiguration PercussionConfiguration { get; set; }
    
    IAudioSessionInstrumentConfiguration Assign(IAudioSessionInstrumentConfiguration rhs);
}

public class AudioSessionInstrumentConfiguration : IAudioSessionInstrumentConfiguration
{
    public AudioSessionInstrumentConfiguration()
    {
    }

    /// <summary>
    /// Copy constructor; reading from a persistent source takes a snapshot of its stored values at
    /// this moment.
    /// </summary>
    public AudioSessionInstrumentConfiguration(IAudioSessionInstrumentConfiguration rhs)
    {
        Assign(rhs);
    }
    
    public virtual LeadConfiguration LeadConfiguration { get; set; }
    public virtual GuitarConfiguration GuitarConfiguration { get; set; }
    public virtual BackingConfiguration BackingConfiguration { get; set; }
    public virtual PercussionConfiguration PercussionConfiguration { get; set; }
    
    public virtual IAudioSessionInstrumentConfiguration Assign(IAudioSessionInstrumentConfiguration rhs)
    {
        this.LeadConfiguration = rhs.LeadConfiguration;
        this.GuitarConfiguration = rhs.GuitarConfiguration;
        this.BackingConfiguration = rhs.BackingConfiguration;
        this.PercussionConfiguration = rhs.PercussionConfiguration;

        return this;
    }
}

public class PersistentAudioSessionInstrumentConfiguration : IAudioSessionInstrumentConfiguration
{
    public const string LeadConfigurationKey = "PersistentAudioSessionInstrumentConfigurationLead";
    public const string GuitarConfigurationKey = "PersistentAudioSessionInstrumentConfigurationGuitar";
    public const string BackingConfigurationKey = "PersistentAudioSessionInstrumentConfigurationBacking";
    public const string PercussionConfigurationKey = "PersistentAudioSessionInstrumentConfigurationPercussion";

    /// <summary>
    /// A null identifier makes every property key the bare constant, so all unnamed instances share
    /// the same saved values.
    /// </summary>
    public PersistentAudioSessionInstrumentConfiguration(string identifier = null)
    {
        Identifier = identifier;
    }

    /// <summary>
    /// These defaults are handed to PlayerProfile.GetProperty with each key, and the lead and
    /// guitar defaults are read from AppSettings on every access. The guitar default is
    /// Backing12String when backing guitar is enabled by default, otherwise Backing6String.
    /// </summary>
    public static LeadConfiguration DefaultLeadConfiguration { get { return (LeadConfiguration)AppSettings.Instance().defaultMelodyInstrument; } }
    public static GuitarConfiguration DefaultGuitarConfiguration { get { return AppSettings.Instance().isBackingGuitarEnabledByDefault ? GuitarConfiguration.Backing12String : GuitarConfiguration.Backing6String; } }
    public static BackingConfiguration DefaultBackingConfiguration { get { return global::BackingConfiguration.Bass; } }
    public static PercussionConfiguration DefaultPercussionConfiguration { get { return global::PercussionConfiguration.Drums; } }

    public string Identifier { get; private set; }

    public virtual LeadConfiguration LeadConfiguration
    {
        // Enum values are stored as int, so renumbering an enum member changes which choice
        // existing saved values map to.
        get { return (LeadConfiguration)PlayerProfile.GetProperty(IdentifierForKey(LeadConfigurationKey), (int)DefaultLeadConfiguration); }
        set { PlayerProfile.SetProperty(IdentifierForKey(LeadConfigurationKey), (int)value); }
    }
    
    public virtual GuitarConfiguration GuitarConfiguration
    {
        get { return (GuitarConfiguration)PlayerProfile.GetProperty(IdentifierForKey(GuitarConfigurationKey), (int)DefaultGuitarConfiguration); }
        set { PlayerProfile.SetProperty(IdentifierForKey(GuitarConfigurationKey), (int)value); }
    }

    public virtual BackingConfiguration BackingConfiguration
    {
        get { return (BackingConfiguration)PlayerProfile.GetProperty(IdentifierForKey(BackingConfigurationKey), (int)DefaultBackingConfiguration); }
        set { PlayerProfile.SetProperty(IdentifierForKey(BackingConfigurationKey), (int)value); }
    }

    public virtual PercussionConfiguration PercussionConfiguration
    {
        get { return (PercussionConfiguration)PlayerProfile.GetProperty(IdentifierForKey(PercussionConfigurationKey), (int)DefaultPercussionConfiguration); }
        set { PlayerProfile.SetProperty(IdentifierForKey(PercussionConfigurationKey), (int)value); }
    }

    public virtual IAudioSessionInstrumentConfiguration Assign(IAudioSessionInstrumentConfiguration rhs)
    {
        // Each assignment writes through to PlayerProfile at once, one key at a time.
        this.LeadConfiguration = rhs.LeadConfiguration;
        this.GuitarConfiguration = rhs.GuitarConfiguration;
        this.BackingConfiguration = rhs.BackingConfiguration;
        this.PercussionConfiguration = rhs.PercussionConfiguration;

        return this;
    }

    private string IdentifierForKey(string key)
    {
        // For example, identifier song42 with LeadConfigurationKey gives
        // song42PersistentAudioSessionInstrumentConfigurationLead.
        return (Identifier != null ? Identifier : string.Empty) + key;
    }
}
