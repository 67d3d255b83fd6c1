/*
 * Immutable event data requesting a message dialog, carrying Gtk message and button types along
 * with a title and a description.
 */
using System;
using Gtk;
using static Solnerel.Rx.OSD;
using Solnerel.Types;

namespace Solnerel.Rx
{
	public class UserMessageDialogEventArgs : EventArgs
	{
		public UserMessageDialogEventArgs(MessageType messageType, ButtonsType buttonType, string title, string description)
		{
			MessageType = messageType;
			ButtonType = buttonType;
			Title = title;
			Description = description;
		}
		/// <summary>
		/// Chains to the four-argument constructor, then adds the aggregate result and the
		/// remote-hiding value; the shorter constructor leaves both at their default values.
		/// </summary>
		public UserMessageDialogEventArgs(MessageType messageType, ButtonsType buttonType, string title, string description, AggregateResult aggregateResult, HideNotificationWindow remoteHiding)
		: this (messageType, buttonType, title, description)
		{
			AggregateResult = aggregateResult;
			RemoteHiding = remoteHiding;
		}

		public MessageType MessageType { get; }
		public ButtonsType ButtonType { get; }
		public string Title { get; }
		public string Description { get; }
		public AggregateResult AggregateResult { get; }
		public HideNotificationWindow RemoteHiding { get; }
	}
}
