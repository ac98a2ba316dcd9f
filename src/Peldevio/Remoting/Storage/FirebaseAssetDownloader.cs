/*
 * Downloads objects from the default Firebase Storage instance by path, as raw bytes, as text, as
 * a Unity texture, or as a download URL. Every byte download goes through
 * DownloadBytesWithLogging. That method caps the download size, logs every underlying exception
 * and then rethrows, so callers always get a faulted task when something fails. Only the texture
 * conversion is scheduled back onto the caller's synchronization context.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Firebase.Storage;
using UnityEngine;

namespace Peldevio.Remoting.Storage
{
	public class FirebaseAssetDownloader : BasicObject, IAssetDownloader
	{
		public Task<Texture2D> DownloadTexture(string path)
		{
			// Texture2D must be created on Unity's main thread, so the continuation runs on the
			// context captured here. TaskScheduler.FromCurrentSynchronizationContext throws
			// InvalidOperationException when no context is current, so call this from the main
			// thread. The 2x2 size is replaced because LoadImage resizes the texture to the
			// decoded image.
			return DownloadBytesWithLogging(path).ContinueWith<Texture2D>((Task<byte[]> task) =>
			{
				// https://cdn.rawgit.com/firebase/quickstart-unity/master/storage/docs/index.html#downloading_a_file

				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(task.Result);
				return tex;
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		public Task<string> DownloadText(string path)
		{
			// https://cdn.rawgit.com/firebase/quickstart-unity/master/storage/docs/index.html#downloading_a_file

			return DownloadBytesWithLogging(path).ContinueWith<string>(task =>
			{
				return System.Text.Encoding.Default.GetString(task.Result);
			});
		}

		public Task<byte[]> DownloadBytes(string path)
		{
			return DownloadBytesWithLogging(path);
		}
		
		private Task<byte[]> DownloadBytesWithLogging(string path)
		{
			// The cap is 10485760 = 10 × 1024 × 1024 bytes. On failure, each flattened inner
			// exception is logged and the AggregateException is rethrown, so downstream
			// continuations that read Result see the fault instead of a null array.
			return FirebaseStorage.DefaultInstance.GetReference(path).GetBytesAsync(10485760L).ContinueWith<byte[]>((Task<byte[]> task) =>
			{
				if (task.IsCanceled)
				{
					throw new TaskCanceledException(task);
				}
				if (task.IsFaulted || task.IsCanceled)
				{
					foreach (var exception in task.Exception.Flatten().InnerExceptions)
					{
						Debug.LogException(exception);
					}
					throw task.Exception;
				}

				return task.Result;
			});
		}

		public Task<Uri> GetDownloadUrl(string path)
		{
			return FirebaseStorage.DefaultInstance.GetReference(path).GetDownloadUrlAsync().ContinueWith<Uri>((Task<Uri> task) =>
			{
				if (task.IsCanceled)
				{
					throw new TaskCanceledException(task);
				}
				if (task.IsFaulted || task.IsCanceled)
				{
					foreach (var exception in task.Exception.Flatten().InnerExceptions)
					{
						Debug.LogException(exception);
					}

					throw task.Exception;
				}

				return task.Result;
			});
		}
	}
}
