/*
 * Enumerates the songs of a set of categories in category order, yielding each songIdInList only
 * once. A repeat in a later category is skipped, and the set of seen ids starts empty on every new
 * enumeration.
 */
using System.Collections;
using System.Collections.Generic;

public class SongEnumerator : IEnumerable<Song>
{
    private ICollection<SongCategory> categories;

    public SongEnumerator(ICollection<SongCategory> categories)
    {
        this.categories = categories;
    }
        
    public IEnumerator<Song> GetEnumerator()
    {
        var encountered = new HashSet<string>();

        foreach (var category in categories)
        {
            foreach (var song in category.GetAllSongs())
            {
                if (!(encountered.Contains(song.songIdInList)))
                {
                    encountered.Add(song.songIdInList);
                    yield return song;
                }
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
