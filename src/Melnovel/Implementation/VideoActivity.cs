/*
 * Video activity with a string Id that VideoActivityPool sets equal to its Key; results use
 * DurationActivityResult.
 */
using Peldevio.Activity;

namespace Melnovel.Implementation
{
	public class VideoActivity : BasicActivity<DurationActivityResult>, Peldevio.IVideoActivity
	{
		public VideoActivity()
		{
		}

        public string Id { get; set; }

        public override string ToString()
        {
            return string.Format("[VideoActivity: Id={0}, Title='{1}', Description='{2}', Key='{3}']", Id, Title, Description, Key);
        }
    }
}
