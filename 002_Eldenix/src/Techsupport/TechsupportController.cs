/*
 * Runs the client side of the tech-support chat and FAQ as static state that listens to Rpc events
 * and re-raises them as its own events for the windows. The static constructor subscribes to the
 * Rpc chat and question events and starts polling for messages. Incoming, outgoing and command
 * messages all go into one shared history list and raise NewMessageReceived. Opening the chat
 * window switches polling to a short interval and starts operator-status checks; closing it
 * reverts both. Outgoing messages wait in a queue and are written one at a time, each later one
 * sent only when the previous write is confirmed.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.Windows.Threading;
using Eldenix.Preferences;
using Eldenix.RPC;
using Eldenix.RPC.Models;
using Eldenix.Techsupport.Models;
using Eldenix.Techsupport.Views;
using Eldenix.Utils;

namespace Eldenix.Techsupport
{
	public static class TechsupportController
	{
		/// <summary>
		/// Polling period in milliseconds while the chat window is open; the long interval below
		/// applies while it is closed.
		/// </summary>
		private const int MESSAGE_CHECK_SHORT_INTERVAL = 4000;

		private const int MESSAGE_CHECK_LONG_INTERVAL = 60000;

		/// <summary>
		/// Five minutes between operator-status requests; this timer runs only while the chat
		/// window is open.
		/// </summary>
		private const int STATUS_CHECK_INTERVAL = 300000;

		/// <summary>
		/// Null means unknown or a request in flight: updateOperatorState sets it to null and
		/// rpc_eChatState stores the reply.
		/// </summary>
		private static bool? operatorState;

		/// <summary>
		/// Counts only messages that arrived while no chat window existed; openChatWindow resets it
		/// to zero.
		/// </summary>
		private static int unreadedCount;

		/// <summary>
		/// Every new ChatWindow is constructed with this list.
		/// </summary>
		private static List<ChatMessage> history;

		/// <summary>
		/// The first entry is the message whose write is in progress; the rest wait their turn.
		/// </summary>
		private static List<string> sendingQueue;

		private static DispatcherTimer messageCheckTimer;

		private static DispatcherTimer statusCheckTimer;

		private static FaqWindow faqWindow;

		private static ChatWindow chatWindow;

		/// <summary>
		/// Passed as the action to TaskbarIcon.showNotify for incoming-message notifications.
		/// </summary>
		private static SimpleHandler openChatDelegate;

		private static List<FaqItem> questions;

		/// <summary>
		/// Pref.lang as it was when updateQuestions last requested the list.
		/// </summary>
		private static string faqLang;

		public static bool? OperatorState
		{
			get
			{
				return TechsupportController.operatorState;
			}
		}

		public static int UnreadedCount
		{
			get
			{
				return TechsupportController.unreadedCount;
			}
		}

		public static List<FaqItem> Questions
		{
			get
			{
				return TechsupportController.questions;
			}
		}

		public static string FaqLang
		{
			get
			{
				return TechsupportController.faqLang;
			}
		}

		public static event SimpleHandler OperatorStateChanged;

		public static event RpcChatMessageHandler NewMessageReceived;

		public static event SimpleHandler UnreadedCountChanged;

		public static event SimpleHandler QuestionsUpdated;

		/// <summary>
		/// Runs once, on first use of the class. The status timer is only created here and is
		/// started by openChatWindow.
		/// </summary>
		static TechsupportController()
		{
			TechsupportController.openChatDelegate = TechsupportController.openChatWindow;
			TechsupportController.history = new List<ChatMessage>();
			TechsupportController.sendingQueue = new List<string>();
			Rpc.eChatState += TechsupportController.rpc_eChatState;
			Rpc.eChatMessage += TechsupportController.rpc_eChatMessage;
			Rpc.eChatWrite += TechsupportController.Rpc_eChatWrite;
			Rpc.eChatCommand += TechsupportController.rpc_eChatCommand;
			Rpc.eQuestionList += TechsupportController.rpc_eQuestionList;
			TechsupportController.statusCheckTimer = new DispatcherTimer();
			TechsupportController.statusCheckTimer.Interval = TimeSpan.FromMilliseconds(STATUS_CHECK_INTERVAL);
			TechsupportController.statusCheckTimer.Tick += delegate(object sender, EventArgs e)
			{
				TechsupportController.updateOperatorState();
			};
			TechsupportController.messageCheckTimer = new DispatcherTimer();
			TechsupportController.messageCheckTimer.Interval = TimeSpan.FromMilliseconds(MESSAGE_CHECK_LONG_INTERVAL);
			TechsupportController.messageCheckTimer.Tick += delegate(object sender, EventArgs e)
			{
				TechsupportController.updateMessages();
			};
			TechsupportController.messageCheckTimer.Start();
			// Reads at once, because the timer's first tick comes only after the full 60-second
			// interval.
			TechsupportController.updateMessages();
		}

		private static void rpc_eChatState(bool _isOnline)
		{
			TechsupportController.operatorState = _isOnline;
			if (TechsupportController.OperatorStateChanged != null)
			{
				TechsupportController.OperatorStateChanged();
			}
		}

		/// <summary>
		/// With no chat window, the message counts as unread and a notification is shown; with an
		/// open but inactive window, only the notification is shown; with an active window, neither
		/// happens.
		/// </summary>
		private static void rpc_eChatMessage(ChatMessage _message)
		{
			TechsupportController.history.Add(_message);
			if (TechsupportController.chatWindow == null)
			{
				TechsupportController.unreadedCount++;
				if (TechsupportController.UnreadedCountChanged != null)
				{
					TechsupportController.UnreadedCountChanged();
				}
				TaskbarIcon.showNotify(NotifyType.INFO, string.Format("{0}\n{1}", Lang.current.new_incoming_message, _message.text), TechsupportController.openChatDelegate, false);
			}
			else if (!TechsupportController.chatWindow.IsActive)
			{
				TaskbarIcon.showNotify(NotifyType.INFO, string.Format("{0}\n{1}", Lang.current.new_incoming_message, _message.text), TechsupportController.openChatDelegate, false);
			}
			if (TechsupportController.NewMessageReceived != null)
			{
				TechsupportController.NewMessageReceived(_message);
			}
		}

		/// <summary>
		/// Drops the head of the queue, which is the message this confirmation belongs to, then
		/// starts writing the next one if any remain.
		/// </summary>
		private static void Rpc_eChatWrite(bool _isSuccessfully)
		{
			lock (TechsupportController.sendingQueue)
			{
				TechsupportController.sendingQueue.RemoveAt(0);
				if (TechsupportController.sendingQueue.Count > 0)
				{
					Rpc.rChatWrite(Base64.encode(TechsupportController.sendingQueue[0]));
				}
			}
		}

		/// <summary>
		/// Commands not in ASK_BEFORE_PROCESS run before the dialog, so the dialog can show their
		/// report. Listed commands run only after the user agrees, so their dialog gets an empty
		/// report.
		/// </summary>
		private static void rpc_eChatCommand(string _command)
		{
			ChatMessage chatMessage;
			string report = string.Empty;
			if (!CommandProcessor.ASK_BEFORE_PROCESS.Contains(_command))
			{
				report = CommandProcessor.process(_command);
			}
			CommandDialog commandDialog = new CommandDialog(_command, report);
			if (TechsupportController.chatWindow != null)
			{
				commandDialog.Owner = TechsupportController.chatWindow;
			}
			// ShowDialog returns bool?, so a null result counts as a refusal, the same as false.
			if (commandDialog.ShowDialog() == true)
			{
				if (CommandProcessor.ASK_BEFORE_PROCESS.Contains(_command))
				{
					report = CommandProcessor.process(_command);
				}
				Rpc.rUploadLog(Base64.encode(report));
				chatMessage = new ChatMessage(string.Format("{0} - {1}", _command, Lang.current.done), ChatMessageTypes.COMMAND);
			}
			else
			{
				// A refusal still uploads a log, containing a fixed note instead of the report.
				Rpc.rUploadLog(Base64.encode("User do not allow to send report"));
				chatMessage = new ChatMessage(string.Format("{0} - {1}", _command, Lang.current.disallowed), ChatMessageTypes.COMMAND);
			}
			// The outcome is recorded as a COMMAND entry, so the chat shows it like any other
			// message.
			TechsupportController.history.Add(chatMessage);
			if (TechsupportController.NewMessageReceived != null)
			{
				TechsupportController.NewMessageReceived(chatMessage);
			}
		}

		private static void rpc_eQuestionList(List<FaqItem> _questions)
		{
			TechsupportController.questions = _questions;
			if (TechsupportController.QuestionsUpdated != null)
			{
				TechsupportController.QuestionsUpdated();
			}
		}

		/// <summary>
		/// Keeps at most one FAQ window; a repeat call brings the existing one forward.
		/// </summary>
		public static void openFaqWindow()
		{
			if (TechsupportController.faqWindow != null)
			{
				TechsupportController.faqWindow.Show();
				TechsupportController.faqWindow.Activate();
				return;
			}
			TechsupportController.faqWindow = new FaqWindow();
			TechsupportController.faqWindow.Closed += TechsupportController.faqWindow_Closed;
			TechsupportController.faqWindow.Show();
		}

		private static void faqWindow_Closed(object sender, EventArgs e)
		{
			// Clearing the field lets the next openFaqWindow create a fresh window instead of
			// reusing the closed one.
			TechsupportController.faqWindow.Closed -= TechsupportController.faqWindow_Closed;
			TechsupportController.faqWindow = null;
		}

		public static void openChatWindow()
		{
			if (TechsupportController.chatWindow != null)
			{
				TechsupportController.chatWindow.Show();
				TechsupportController.chatWindow.Activate();
				return;
			}
			// Creating the window clears the unread count and switches to 4-second polling. Status
			// checks start here, but the first one comes only after five minutes.
			TechsupportController.chatWindow = new ChatWindow(TechsupportController.history);
			TechsupportController.chatWindow.Closed += TechsupportController.chatWindow_Closed;
			TechsupportController.messageCheckTimer.Interval = TimeSpan.FromMilliseconds(MESSAGE_CHECK_SHORT_INTERVAL);
			TechsupportController.unreadedCount = 0;
			if (TechsupportController.UnreadedCountChanged != null)
			{
				TechsupportController.UnreadedCountChanged();
			}
			TechsupportController.chatWindow.Show();
			TechsupportController.statusCheckTimer.Start();
		}

		private static void chatWindow_Closed(object sender, EventArgs e)
		{
			TechsupportController.chatWindow.Closed -= TechsupportController.chatWindow_Closed;
			// Lets the next openChatWindow build a new window; incoming messages again count as
			// unread from here on.
			TechsupportController.chatWindow = null;
			TechsupportController.messageCheckTimer.Interval = TimeSpan.FromMilliseconds(MESSAGE_CHECK_LONG_INTERVAL);
			TechsupportController.statusCheckTimer.Stop();
		}

		public static void updateOperatorState()
		{
			// Listeners see the unknown state before the request goes out and keep it until
			// rpc_eChatState stores the reply.
			TechsupportController.operatorState = null;
			if (TechsupportController.OperatorStateChanged != null)
			{
				TechsupportController.OperatorStateChanged();
			}
			Rpc.rChatState();
		}

		public static void updateMessages()
		{
			Rpc.rChatRead();
		}

		public static void updateQuestions()
		{
			// Questions reads null until rpc_eQuestionList delivers the new list.
			TechsupportController.questions = null;
			TechsupportController.faqLang = Pref.lang;
			Rpc.rQuestionList(TechsupportController.GetOsName(), App.VERSION_NAME);
		}

		/// <summary>
		/// The message goes into the history before sending, so the UI shows it at once. If A and B
		/// are sent quickly, A is written and B waits; when A's write is confirmed, A is removed
		/// and B is written.
		/// </summary>
		public static void send(string _msg)
		{
			ChatMessage chatMessage = new ChatMessage(_msg, ChatMessageTypes.USER_MESSAGE);
			TechsupportController.history.Add(chatMessage);
			if (TechsupportController.NewMessageReceived != null)
			{
				TechsupportController.NewMessageReceived(chatMessage);
			}
			lock (TechsupportController.sendingQueue)
			{
				TechsupportController.sendingQueue.Add(_msg);
				// A count of 1 means nothing was in flight, so this message starts the write
				// chain; otherwise Rpc_eChatWrite sends it later.
				if (TechsupportController.sendingQueue.Count == 1)
				{
					Rpc.rChatWrite(Base64.encode(TechsupportController.sendingQueue[0]));
				}
			}
		}

		/// <summary>
		/// Queries WMI for the operating system caption and returns the first one, or an empty
		/// string if the query returns no rows.
		/// </summary>
		public static string GetOsName()
		{
			string result = string.Empty;
			using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
			using (ManagementObjectCollection managementObjects = managementObjectSearcher.Get())
			{
				foreach (ManagementObject managementObject in managementObjects)
				{
					result = managementObject["Caption"].ToString();
					break;
				}
			}
			return result;
		}
	}
}
