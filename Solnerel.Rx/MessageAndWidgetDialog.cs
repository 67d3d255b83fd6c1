using Gtk;
using Solnerel.Rx;



namespace Solnerel.Rx
{
	public partial class MessageAndWidgetDialog : Solnerel.Rx.BaseDialog
	{
		public Gtk.Widget Widget {get; private set;}


		/// <summary>
		/// Initializes a new instance of the <see cref="MessageAndWidgetDialog"/> class.
		/// </summary>
		/// <param name='windowParent'>
		/// Window parent.
		/// </param>
		/// <param name='title'>
		/// Title.
		/// </param>
		/// <param name='message'>
		/// Message.
		/// </param>
		/// <param name='widget'>
		/// Widget.
		/// </param>
		/// <param name='buttonsType'>
		/// Buttons type.
		/// </param>
		public MessageAndWidgetDialog (
			Window  windowParent, string  title, string message, Widget widget,
			ButtonsType  buttonsType)
				: base (
				windowParent, title, string.Empty, string.Empty,
				MessageType.Other, buttonsType)
		{
			// Build creates the labels, box and alignment; every line below uses them, so it must
			// run first.
			this.Build ();

			this.Configure (this.MessageAndWidgetDialog_ButtonBox, this.MessageAndWidgetDialog_Label_WindowTitle);

			// The base receives empty message strings; the message lives only in this dialog's own
			// label.
			this.MessageAndWidgetDialog_Label_Message.Text = message;

			// Added after Build has already called ShowAll, so the widget appears only if it is
			// shown itself.
			this.MessageAndWidgetDialog_Alignment.Add (widget);

			Widget = widget;

		}

		/// <summary>
		/// Updates the message.
		/// </summary>
		/// <param name='message'>
		/// Message.
		/// </param>
		public void UpdateMessage(string message, bool useMarkUp = false)
		{
			this.MessageAndWidgetDialog_Label_Message.UseMarkup = useMarkUp;
			if (useMarkUp)
				this.MessageAndWidgetDialog_Label_Message.Markup = message;
			else
				this.MessageAndWidgetDialog_Label_Message.Text = message;
		}

	}
}
