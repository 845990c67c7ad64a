/*
 * Opens the download location from SonanokaVersion, ignoring any exception.
 */
namespace Evrotra.Sonanoka
{
	using UnityEngine;
	class Download : MonoBehaviour
	{
		public void DownloadButton()
		{
			try
			{
				Application.OpenURL(SonanokaVersion.GetDownloadLocation());
			}
			catch { }
		}
	}
}
