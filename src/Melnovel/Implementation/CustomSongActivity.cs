/*
 * Custom song activity with a string Id beside its key; CustomSongActivityPool sets both to the
 * same value, and results are booleans.
 */
using Peldevio.Activity;

namespace Melnovel.Implementation
{
	public class CustomSongActivity : BasicActivity<BooleanActivityResult>, Peldevio.ICustomSongActivity
	{
		public CustomSongActivity()
		{
		}

        public string Id { get; set; }

        public override string ToString()
        {
            return string.Format("[CustomSongActivity: Id={0}, Title='{1}', Description='{2}', Key='{3}']", Id, Title, Description, Key);
        }
    }
}
