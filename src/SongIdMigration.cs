using System.Collections.Generic;

// Ids of songs from the legacy song XML that the song catalog knows under another id.
public static class SongIdMigration
{
	public static readonly Dictionary<string, string> LegacySongXmlIdToCatalogSongId = new Dictionary<string, string>();
}
