/*
 * Backs the chat screen for one ChatTopic. InitChat loads that topic's Chat from the shared
 * ChatClient and subscribes to its events, which add, replace or remove entries in Models and
 * raise the matching UI callbacks. FetchModels loads the history and GetSections groups it by
 * local calendar day. New text and picture messages are added locally with no id.
 * ResendMessagesIfNeeded runs from the timer and on connection state changes, and sends each
 * message still without an id, oldest first. DisposeChatEvents and DisposeTimer undo
 * InitChatEvents and InitTimer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.Core.ViewModel;
using Mobile.Core.Tools;
using MobileBackend.TeacherSupportApi;
using Mobile.ViewModel;
using System.Linq;
using System.Diagnostics;
using Mobile.Chat;
using SolvoVia.Common;
using SolvoVia.TeacherSupportApi;
using System.Collections;

namespace Mobile.Chat
{
	public class ChatListViewModel : ListViewModel<Message, ChatMessageViewModel>
	{
		public const float IMAGE_SIZE_LIMIT_BYTES = 1024 * 1024;
		public const float IMAGE_FRAME_SIZE_LIMIT = 1024;
		public const int TIMER_RESEND_MILISEC = 30000;
		MobileBackend.TeacherSupportApi.Chat Chat;
		ChatTopic pv_chatType;
		Timer pv_Resending_Timer;

		public Action NewMessage, MessageChanged, MessageDeleted, ConnectionLost, ReloadUI;

		bool pv_messageResendingInProgress; // prevents concurrent resendMessagesIfNeeded

		/// <summary>
		/// Defaults to reporting a network; when it returns false a resend pass sends nothing.
		/// </summary>
		public Func<bool> IsNetworkAvailable = () => true;

		/// <summary>
		/// Guards only the check-and-set of pv_messageResendingInProgress; the sends run outside
		/// the lock because C# allows no await inside a lock.
		/// </summary>
		object resendMessagesSyncRoot = new object();

		ChatListViewModel() : base()
		{ }

		public ChatListViewModel(ChatTopic chatType) : this()
		{
			pv_chatType = chatType;
		}

		/// <summary>
		/// Until this completes Chat is null, so the event setup does nothing and FetchModels falls
		/// into its catch and returns an empty list.
		/// </summary>
		public async Task InitChat()
		{
			Chat = await (await ChatClient.GetInstance()).GetChat(pv_chatType);
			InitChatEvents();
		}

		public void InitChatEvents()
		{
			if (Chat != null)
			{
				Chat.newMessageEvent = (message) =>
				{
					AddModels(new List<Message> { message });
					NewMessage?.Invoke();
				};
				Chat.messageChangedEvent = (message) =>
				{
					// Messages without an id are unsent local copies, so a server change never
					// matches them.
					int idx = Models.FindIndex((x) => x.id != null && x.id.Equals(message.id));
					if (idx >= 0)
					{
						Models[idx] = message;
						MessageChanged?.Invoke();
					}
				};

				Chat.messageDeletedEvent = (messageId) =>
				{
					int idx = Models.FindIndex((x) => x.id != null && x.id.Equals(messageId));
					if (idx >= 0)
					{
						Models.RemoveAt(idx);
					}
					// Raised even when the id was not found in Models.
					MessageDeleted?.Invoke();
				};

				Chat.connectionStateEvent = async (e) =>
				{
					await ResendMessagesIfNeeded();
				};
			}
		}

		protected override async Task<List<Message>> FetchModels()
		{
			try
			{
				return await Chat.LoadHistory();
			}
			catch
			{
				return new List<Message>();
			}
		}

		public override List<List<Message>> GetSections(List<Message> models)
		{
			var result = new List<List<Message>>();
			// Sorts the passed list in place by local time before grouping.
			models.Sort(new MessageHistoryComparer());
			if (models.Count > 0)
			{
				// Starting from DateTime.MinValue makes the first message open the first section.
				DateTime lastDate = DateTime.MinValue;
				List<Message> todayMessages = new List<Message>();
				foreach (var message in models.ToList())
				{
					// A new section starts with each local calendar day. Example: 23:00 and 08:00
					// the next day are 9 hours apart, but land in two sections.
					if (message.date.ToLocalTime().Date != lastDate.ToLocalTime().Date)
					{
						todayMessages = new List<Message>();
						result.Add(todayMessages);
						lastDate = message.date;
					}
					todayMessages.Add(message);
				}
			}
			return result;
		}

		/// <summary>
		/// Creates the message locally with no id and shows it at once; it is sent later through
		/// SendMessage or a resend pass. Returns null if creating it fails.
		/// </summary>
		public Message PresentTextMessageOnUI(string text)
		{
			Message messageResult = null;
			try
			{
				messageResult = Chat.CreateNewTextMessage(text);
				AddModels(new List<Message> {
					messageResult,
				});
			}
			catch (Exception e)
			{
				Debug.WriteLine(e);
			}
			return messageResult;
		}

		public Message PresentImageMessageOnUI(byte[] image)
		{
			Message messageResult = null;
			try
			{
				messageResult = Chat.CreateNewPictureMessage(image);
				AddModels(new List<Message> { messageResult });
			}
			catch (Exception e)
			{
				Debug.WriteLine(e);
			}
			return messageResult;
		}
			
		public bool CanShowPicture(IndexPath indexPath)
		{
			return GetViewModel(indexPath).IsPicture;
		}

		/// <summary>
		/// Loads the picture at indexPath asynchroniously
		/// </summary>
		/// <param name="indexPath">Index path.</param>
		/// <returns>Null, if image couldn't be loaded.</returns>
		public Task<byte[]> LoadPicture(IndexPath indexPath)
		{
			return GetViewModel(indexPath).LoadImage(false);
		}

		/// <summary>
		/// A message that has an id is already on the server, so this completes at once without
		/// sending.
		/// </summary>
		public Task SendMessage(Message message)
		{
			if (message.id != null)
			{
				return Task.FromResult(false);
			}
			return Chat.SendMessage(message);
		}

		public void InitTimer()
		{
			// ResendTimerInvoked is the callback, with TIMER_RESEND_MILISEC (30,000 ms).
			pv_Resending_Timer = new Timer(ResendTimerInvoked, TIMER_RESEND_MILISEC);
		}

		public void DisposeTimer()
		{
			pv_Resending_Timer?.Dispose();
			pv_Resending_Timer = null;
		}

		public void DisposeChatEvents()
		{
			if (Chat != null)
			{
				Chat.newMessageEvent = null;
				Chat.messageChangedEvent = null;
				Chat.messageDeletedEvent = null;
				Chat.connectionStateEvent = null;
			}
		}

		public string ChatType
		{
			get
			{
				return ChatTypeViewModel.GetTopicTitleByTopicId(pv_chatType.value);
			}
		}

		async Task ResendTimerInvoked()
		{
			if (Models != null)
			{
				await ResendMessagesIfNeeded();
			}
		}

		async Task ResendMessagesIfNeeded()
		{
			lock (resendMessagesSyncRoot)
			{
				// If a pass is already running, a concurrent call returns at once rather than
				// sending the same messages twice.
				if (pv_messageResendingInProgress)
				{
					return;
				}
				pv_messageResendingInProgress = true;
			}
			try
			{
				if (IsNetworkAvailable())
				{
					var resendMessages = Models.FindAll(m => m.id == null);
					if (!resendMessages.Any())
					{
						return;
					} // NO CHANGE (NO MESSAGES TO RESEND)
					resendMessages.Sort(new MessageHistoryComparer());
					// Select is lazy, so each SendMessage starts only when the loop reaches it;
					// messages go out one at a time, oldest first, and a failed send is logged
					// without stopping the rest.
					var tasks = resendMessages.Select(m => SendMessage(m));
					foreach (var task in tasks)
					{
						try
						{
							await task;
						}
						catch (Exception e)
						{
							Debug.WriteLine(e);
						}
					}
					// Raised after any pass that found unsent messages, whether the sends
					// succeeded or not.
					ReloadUI?.Invoke();
				}
			}
			finally
			{
				// Also reached through the early return, so the flag is cleared on every exit.
				pv_messageResendingInProgress = false;
			}
		}
	}

	public class MessageHistoryComparer : IComparer<Message>
	{
		public int Compare(Message x, Message y)
		{
			return x.date.ToLocalTime().CompareTo(y.date.ToLocalTime());
		}
	}
	/// <summary>
	/// Message comparere by id.
	/// Warning: Messages that have not been sent to server may be defined equal
	/// </summary>
	public class MessageByIdEqualityComparer : IEqualityComparer<Message>
	{
		public bool Equals(Message x, Message y)
		{
			// Null on either side never counts as equal, not even two nulls.
			if (x == null || y == null)
			{
				return false;
			}
			// Two unsent messages are compared with x == y; an unsent and a sent message never
			// match.
			if (x.id == null && y.id == null)
			{
				return x == y;
			}
			if (x.id == null || y.id == null)
			{
				return false;
			}
			return x.id.value.Equals(y.id.value);
		}

		public int GetHashCode(Message obj)
		{
			// Hashing follows Equals: unsent messages use the object's own hash, sent ones the
			// hash of the id value.
			if (obj.id == null)
			{
				return obj.GetHashCode();
			}
			return obj.id.value.GetHashCode();
		}
	}
}
