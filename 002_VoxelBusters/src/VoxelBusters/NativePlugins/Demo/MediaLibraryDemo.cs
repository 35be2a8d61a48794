/*
 * Media library demo on the disabled-feature base, with Inspector-serialized inputs: a texture, a
 * direct video file link, a YouTube video ID and an HTML embed string.
 */
using UnityEngine;
using VoxelBusters.Utility;

namespace VoxelBusters.NativePlugins.Demo
{
	public class MediaLibraryDemo : NPDisabledFeatureDemo 
	{
		#region Fields		
		
		[SerializeField, Header ("Image Section")]
		private Texture2D		m_texture;
		[SerializeField, Header ("Video Section"), Tooltip ("This needs to be direct link to the video file. ex: http://www.google.com/video.mp4")]
		private string			m_videoURL;
		[SerializeField]
		private string			m_youtubeVideoID;	
		[SerializeField]
		private string			m_embedHTMLString;

		#endregion
	}
}
