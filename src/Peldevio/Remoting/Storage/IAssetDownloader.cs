using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Peldevio.Remoting.Storage
{
	public interface IAssetDownloader
	{
		Task<Texture2D> DownloadTexture(string path);

		Task<string> DownloadText(string path);

		Task<Uri> GetDownloadUrl(string path);
	}
}
