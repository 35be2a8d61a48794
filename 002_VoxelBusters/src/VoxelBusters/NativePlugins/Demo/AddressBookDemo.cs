/*
 * Adds only fields to the disabled-feature demo base: a row height of 150, a column width,
 * contacts, their pictures, a scroll view and a 50-contact cap.
 */
using UnityEngine;
using VoxelBusters.Utility;

namespace VoxelBusters.NativePlugins.Demo
{
	public class AddressBookDemo : NPDisabledFeatureDemo 
	{
		#region Fields

		private float							m_eachRowHeight	= 150f;
		private float 							m_eachColumnWidth;
		private AddressBookContact[]			m_contactsInfo;		
		private Texture[]						m_contactPictures;
		private GUIScrollView					m_contactsScrollView;
		private int m_maxContactsToRender = 50;

		#endregion
	}
}
