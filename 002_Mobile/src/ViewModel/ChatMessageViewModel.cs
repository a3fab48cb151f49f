/*
 * Presents one teacher-support chat message for display. It classifies the message by sender and
 * by whether it carries a picture, formats its date in local time, and loads the picture bytes on
 * request.
 */
using System;
using Mobile.Core.ViewModel;
using MobileBackend.TeacherSupportApi;
using Mobile.Core.Model;
using Mobile.Tools;
using Mobile.Core.Tools;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Mobile.ViewModel
{
	public class ChatMessageViewModel : IndexedViewModel<Message>
	{
		public ChatMessageViewModel (Message model, IndexPath indexPath)
			: base (model, indexPath)
		{
		}

		public ChatMessageType MessageType
		{ 
			get
			{
				// Covers four cases: messages from the current user are outgoing and others
				// incoming, and each becomes an image type when a picture is present.
				ChatMessageType result = ChatMessageType.IncomingMessage;
				if (Model.sentByCurrentUser)
				{
					if (Model.picture == null)
					{
						result = ChatMessageType.OutgoingMessage;
					}
					else
					{
						result = ChatMessageType.OutgoingImage;
					}
				}
				else
				{
					if (Model.picture == null)
					{
						result = ChatMessageType.IncomingMessage;
					}
					else
					{
						result = ChatMessageType.IncomingImage;
					}
				}

				return result;
			}
			
		}

		public string Text
		{
			get { return Model.text; }
		}

		public bool IsSystemMessage
		{
			get { return true; }
		}

		public string Time
		{
			// Uses a 24-hour clock; DayMonth puts the month first, so 7 March shows as 03.07.
			get { return Model.date.ToLocalTime().ToString("HH:mm"); }
		}

		public string DayMonth
		{
			get { return Model.date.ToLocalTime().ToString("MM.dd"); }
		}

		public bool IsPicture
		{
			get { return Model.picture != null; }
		}

		public bool IsSent
		{ 
			// A message counts as sent once the server has given it an id.
			get { return Model.id != null; }
		}

		public async Task<byte[]> LoadImage(bool isThumbnail = false)
		{
			byte[] image = null;

			try 
			{
				// isThumbnail chooses the thumbnail or full size. A failure is written to debug
				// output and the method returns null instead of throwing.
				image = await Model.picture?.GetPictureBytes(isThumbnail ? MobileBackend.TeacherSupportApi.PictureInfo.SizeType.Thumb : MobileBackend.TeacherSupportApi.PictureInfo.SizeType.Full);
			} 
			catch (Exception e) 
			{
				Debug.WriteLine(e);
			}
			return image;
		}
	}
}
