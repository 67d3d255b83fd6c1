/*
 * Builds a modal top-level GTK window that shows a title, an icon chosen by message type, a
 * wrapped description, an optional collapsible details pane and a row of stock buttons, then runs
 * its own event loop until the window is hidden. The constructor lays out the widgets through
 * Build, fills them in, sizes the window to its content and hides it. Run then shows the window
 * and pumps GTK events until the window becomes invisible or the caller's flag turns true. A
 * button click stores the matching response in responseType and hides the window, which ends Run's
 * loop and makes that response Run's return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gtk;
using Utilities.Device;

namespace Solnerel.Rx
{
	public class CustomDialogMessage : Gtk.Window
	{
		private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(typeof(CustomDialogMessage)));

		/// <summary>
		/// Maps each message type to a stock icon id; Other maps to an empty string, but the
		/// constructor skips Other before looking it up.
		/// </summary>
		private static readonly IReadOnlyDictionary<MessageType, string> DescriptionPairForImage = new Dictionary<MessageType, string>
		{
			{ MessageType.Error, Stock.DialogError},
			{ MessageType.Info, Stock.DialogInfo },
			{ MessageType.Question, Stock.DialogQuestion },
			{ MessageType.Warning, Stock.DialogWarning },
			{ MessageType.Other, String.Empty }
		};

		/// <summary>
		/// Label and response of each button, filled by ConfigureButtons; OnButtonClicked matches
		/// the clicked button's label here, and the first entry with that label wins.
		/// </summary>
		private IList<(string ButtonLabel, ResponseType ButtonResponse)> buttonsConfiguration;
		/// <summary>
		/// Stays None until a button is clicked, so closing with Escape or through Run's flag makes
		/// Run return None.
		/// </summary>
		private ResponseType responseType = ResponseType.None;

		#pragma warning disable
		private global::Gtk.ScrolledWindow Frame;
		private global::Gtk.VBox Dialog;
		private global::Gtk.Label WindowTitle;
		private global::Gtk.HBox IconDescription;
		private global::Gtk.Image IconDialog;
		private global::Gtk.ScrolledWindow GtkScrolledWindowDescription;
		private global::Gtk.Label Description;
		private global::Gtk.Expander ErrorExpander;
		private global::Gtk.ScrolledWindow GtkScrolledWindow;
		private global::Gtk.TextView TextView;
		private global::Gtk.Label ExpanderLabel;
		private global::Gtk.HButtonBox ButtonBox;
		#pragma warning restore

		/// <summary>
		/// Details that are null or whitespace hide the expander. A buttons value not handled in
		/// ConfigureButtons gives a single Close button.
		/// </summary>
		public CustomDialogMessage (String title, String description, String details = null, MessageType type = MessageType.Info, ButtonsType buttons = ButtonsType.Close): base (Gtk.WindowType.Toplevel)
		{
			this.Build ();

			// Presents the window again whenever it loses focus, so it stays in front while open.
			FocusOutEvent += (object obj, FocusOutEventArgs args) => Present();

			// Other gets no icon, so the image stays empty as Build created it.
			if (type != MessageType.Other)
			{
				string iconStock;

				if (DescriptionPairForImage.TryGetValue(type, out iconStock))
				{
					IconDialog.SetFromStock(iconStock, IconSize.Dialog);
				}
			}

			// ConfigureButtons has to run before this loop because it assigns
			// buttonsConfiguration.
			ConfigureButtons(buttons);
			foreach (var button in buttonsConfiguration)
			{
				Button tmpButton = new Gtk.Button(button.ButtonLabel);
				// The Label keeps the stock id, which is the value OnButtonClicked later compares
				// against.
				tmpButton.UseStock = true;
				tmpButton.Image.Hide();
				tmpButton.Clicked += OnButtonClicked;
				ButtonBox.Add(tmpButton);
			}


			// Shows the title large and bold through Pango markup, replacing the placeholder text
			// set in Build.
			WindowTitle.Markup = String.Format ("<span size=\"x-large\"><b>{0}</b></span>", title);
			Description.Text = description;



			int detailsHeight = 0;

			// Without details, the expander is hidden and its box padding set to zero, so it takes
			// no space. NoShowAll stops the ShowAll call in Run from showing it again.
			if (String.IsNullOrWhiteSpace(details))
			{
				ErrorExpander.NoShowAll = true;
				ErrorExpander.Hide();
				(Dialog[ErrorExpander] as Box.BoxChild).Padding = 0;
			}
			else
			{
				TextView.Buffer.Text = details;

				//Need to compute height manually
				detailsHeight += ExpanderLabel.SizeRequest().Height;
				// Spacing separates the expander from the row above it. The padding counts twice
				// because a box child's padding goes on both sides. With a 20-pixel label, spacing
				// 6 and padding 10, the total is 20 + 6 + 20 = 46.
				detailsHeight += Dialog.Spacing;
				detailsHeight += ((int)(Dialog[ErrorExpander] as Box.BoxChild).Padding * 2);
			}

			// The height is the button box's allocated y offset plus the window border plus the
			// details allowance; the requested width is kept.
			this.Resize(this.WidthRequest , this.ButtonBox.Allocation.Y + (int)BorderWidth + detailsHeight);

			// Build showed the window, so it is hidden here and Run shows it when needed.
			Hide ();
		}

		/// <summary>
		/// Blocks the caller in a manual loop. When GTK events are pending it handles one
		/// iteration; otherwise it sleeps 100 ms before checking again. The loop ends once the
		/// window is hidden by a button or Escape, or once the caller's ref flag reads true.
		/// Because it calls Gtk.Application.RunIteration, it belongs on the GTK main thread.
		/// </summary>
		internal int Run(ref bool hideNotificationWindow)
		{
			GrabFocus();
			ShowAll ();

			while (this.Visible && !hideNotificationWindow)
			{
				if (Gtk.Application.EventsPending())
				{
					Gtk.Application.RunIteration();
				}
				else
				{
					Thread.Sleep(100);
				}
			}

			// Returns the stored ResponseType as an int, for example ResponseType.Ok for the Ok
			// button.
			return (int)responseType;
		}

		/// <summary>
		/// Escape hides the window, which ends Run's loop with the response unchanged; the base
		/// handler still runs for every key.
		/// </summary>
		protected override bool OnKeyReleaseEvent (Gdk.EventKey eventKey)
		{
			if (eventKey.Key == Gdk.Key.Escape)
			{
				Hide ();
			}

			return base.OnKeyReleaseEvent (eventKey);
		}

		/// <summary>
		/// Finds the response by matching the clicked button's Label against the configured labels;
		/// First throws if no label matches.
		/// </summary>
		void OnButtonClicked(object sender, EventArgs e)
		{
			var button = sender as Button;
			this.responseType = buttonsConfiguration
				.First(t => t.ButtonLabel == button.Label).ButtonResponse;
			this.Hide ();
		}

		/// <summary>
		/// Builds the label and response list for a ButtonsType. None gives an empty list and so no
		/// buttons, which leaves Escape or the caller's flag as the only ways to end Run. Close,
		/// and any value not listed, fall to a single Close button.
		/// </summary>
		void ConfigureButtons(ButtonsType buttons)
		{
			var buttonsConf = new List<(string ButtonLabel, ResponseType ButtonResponse)>();

			switch (buttons)
			{
			case ButtonsType.None:
				break;
			case ButtonsType.Cancel:
				buttonsConf.Add((Stock.Cancel, ResponseType.Cancel));
				break;
			default:
			case ButtonsType.Close:
				buttonsConf.Add((Stock.Close, ResponseType.Close));
				break;
			case ButtonsType.Ok:
				buttonsConf.Add((Stock.Ok, ResponseType.Ok));
				break;
			case ButtonsType.OkCancel:
				buttonsConf.Add((Stock.Ok, ResponseType.Ok));
				buttonsConf.Add((Stock.Cancel, ResponseType.Cancel));
				break;
			case ButtonsType.YesNo:
				buttonsConf.Add((Stock.Yes, ResponseType.Yes));
				buttonsConf.Add((Stock.No, ResponseType.No));
				break;
			}

			this.buttonsConfiguration = buttonsConf;
		}

		/// <summary>
		/// Adds the details pane's requested height when Expanded is true and subtracts it
		/// otherwise, keeping the requested width. With a 100-pixel request, a 225-pixel-high
		/// window becomes 325 or 125.
		/// </summary>
		void OnErrorExpanderActivated(object sender, EventArgs e)
		{
			int heightOffset = 0;
			int curHeight;
			int curWidth;

			this.GetSize(out curWidth, out curHeight);

			if (this.ErrorExpander.Expanded)
			{
				heightOffset += this.GtkScrolledWindow.HeightRequest;
			}
			else
			{
				heightOffset -= this.GtkScrolledWindow.HeightRequest;
			}

			this.Resize(WidthRequest, curHeight + heightOffset);
		}

		/// <summary>
		/// Creates the widget tree: a scrolled Frame holding a viewport around the Dialog VBox. The
		/// VBox children, in order, are the title label, the icon and description row, the details
		/// expander and the button box. It shows all children and the window, then hooks expander
		/// activation to the resize handler.
		/// </summary>
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			// Widget Solnerel.Rx.CustomDialogMessage
			this.WidthRequest = 410;
			this.HeightRequest = 225;
			this.Name = "Solnerel.Rx.CustomDialogMessage";
			this.Title = Mono.Unix.Catalog.GetString ("Window");
			this.WindowPosition = ((global::Gtk.WindowPosition)(1));
			this.Modal = true;
			// Container child Solnerel.Rx.CustomDialogMessage.Gtk.Container+ContainerChild
			this.Frame = new global::Gtk.ScrolledWindow ();
			this.Frame.WidthRequest = 410;
			this.Frame.CanFocus = true;
			this.Frame.Name = "Frame";
			this.Frame.VscrollbarPolicy = ((global::Gtk.PolicyType)(2));
			this.Frame.HscrollbarPolicy = ((global::Gtk.PolicyType)(2));
			this.Frame.ShadowType = ((global::Gtk.ShadowType)(2));
			// Container child Frame.Gtk.Container+ContainerChild
			global::Gtk.Viewport w1 = new global::Gtk.Viewport ();
			w1.ShadowType = ((global::Gtk.ShadowType)(0));
			// Container child GtkViewport.Gtk.Container+ContainerChild
			this.Dialog = new global::Gtk.VBox ();
			this.Dialog.WidthRequest = 370;
			this.Dialog.Name = "Dialog";
			this.Dialog.Spacing = 6;
			this.Dialog.BorderWidth = ((uint)(16));
			// Container child Dialog.Gtk.Box+BoxChild
			this.WindowTitle = new global::Gtk.Label ();
			this.WindowTitle.Name = "WindowTitle";
			this.WindowTitle.LabelProp = Mono.Unix.Catalog.GetString ("Title");
			this.WindowTitle.UseMarkup = true;
			this.WindowTitle.Justify = ((global::Gtk.Justification)(3));
			this.Dialog.Add (this.WindowTitle);
			global::Gtk.Box.BoxChild w2 = ((global::Gtk.Box.BoxChild)(this.Dialog [this.WindowTitle]));
			w2.Position = 0;
			w2.Expand = false;
			w2.Padding = ((uint)(5));
			// Container child Dialog.Gtk.Box+BoxChild
			this.IconDescription = new global::Gtk.HBox ();
			this.IconDescription.WidthRequest = 330;
			this.IconDescription.Name = "IconDescription";
			this.IconDescription.Spacing = 10;
			this.IconDescription.BorderWidth = ((uint)(4));
			// Container child IconDescription.Gtk.Box+BoxChild
			this.IconDialog = new global::Gtk.Image ();
			this.IconDialog.Name = "IconDialog";
			this.IconDescription.Add (this.IconDialog);
			global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.IconDescription [this.IconDialog]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			w3.Padding = ((uint)(10));
			// Container child IconDescription.Gtk.Box+BoxChild
			this.GtkScrolledWindowDescription = new global::Gtk.ScrolledWindow ();
			this.GtkScrolledWindowDescription.WidthRequest = 260;
			this.GtkScrolledWindowDescription.HeightRequest = 50;
			this.GtkScrolledWindowDescription.Name = "GtkScrolledWindowDescription";
			this.GtkScrolledWindowDescription.HscrollbarPolicy = ((global::Gtk.PolicyType)(2));
			// Container child GtkScrolledWindowDescription.Gtk.Container+ContainerChild
			global::Gtk.Viewport w4 = new global::Gtk.Viewport ();
			w4.ShadowType = ((global::Gtk.ShadowType)(0));
			// Container child GtkViewport.Gtk.Container+ContainerChild
			this.Description = new global::Gtk.Label ();
			this.Description.WidthRequest = 250;
			this.Description.Name = "Description";
			this.Description.Xalign = 0F;
			this.Description.LabelProp = Mono.Unix.Catalog.GetString ("Description");
			this.Description.Wrap = true;
			this.Description.Justify = ((global::Gtk.Justification)(3));
			w4.Add (this.Description);
			this.GtkScrolledWindowDescription.Add (w4);
			this.IconDescription.Add (this.GtkScrolledWindowDescription);
			global::Gtk.Box.BoxChild w6 = ((global::Gtk.Box.BoxChild)(this.IconDescription [this.GtkScrolledWindowDescription]));
			w6.Position = 1;
			w6.Padding = ((uint)(10));
			this.Dialog.Add (this.IconDescription);
			global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.Dialog [this.IconDescription]));
			w7.Position = 1;
			w7.Padding = ((uint)(5));
			// Container child Dialog.Gtk.Box+BoxChild
			this.ErrorExpander = new global::Gtk.Expander (null);
			this.ErrorExpander.CanFocus = true;
			this.ErrorExpander.Name = "ErrorExpander";
			// Container child ErrorExpander.Gtk.Container+ContainerChild
			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow ();
			this.GtkScrolledWindow.HeightRequest = 100;
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = ((global::Gtk.ShadowType)(1));
			// Container child GtkScrolledWindow.Gtk.Container+ContainerChild
			this.TextView = new global::Gtk.TextView ();
			this.TextView.WidthRequest = 0;
			this.TextView.HeightRequest = 0;
			// The details view is insensitive, non-editable and has no cursor, so it only displays
			// text.
			this.TextView.Sensitive = false;
			this.TextView.Name = "TextView";
			this.TextView.Editable = false;
			this.TextView.CursorVisible = false;
			this.TextView.AcceptsTab = false;
			this.TextView.Justification = ((global::Gtk.Justification)(3));
			this.TextView.WrapMode = ((global::Gtk.WrapMode)(3));
			this.GtkScrolledWindow.Add (this.TextView);
			this.ErrorExpander.Add (this.GtkScrolledWindow);
			this.ExpanderLabel = new global::Gtk.Label ();
			// This 20-pixel request feeds the label height the constructor adds to the details
			// allowance.
			this.ExpanderLabel.HeightRequest = 20;
			this.ExpanderLabel.Name = "ExpanderLabel";
			this.ExpanderLabel.LabelProp = Mono.Unix.Catalog.GetString ("More details");
			this.ExpanderLabel.UseUnderline = true;
			this.ErrorExpander.LabelWidget = this.ExpanderLabel;
			this.Dialog.Add (this.ErrorExpander);
			global::Gtk.Box.BoxChild w11 = ((global::Gtk.Box.BoxChild)(this.Dialog [this.ErrorExpander]));
			w11.Position = 2;
			w11.Expand = false;
			w11.Fill = false;
			w11.Padding = ((uint)(10));
			// Container child Dialog.Gtk.Box+BoxChild
			this.ButtonBox = new global::Gtk.HButtonBox ();
			this.ButtonBox.Name = "ButtonBox";
			this.ButtonBox.Spacing = 4;
			this.ButtonBox.LayoutStyle = ((global::Gtk.ButtonBoxStyle)(4));
			this.Dialog.Add (this.ButtonBox);
			global::Gtk.Box.BoxChild w12 = ((global::Gtk.Box.BoxChild)(this.Dialog [this.ButtonBox]));
			w12.Position = 3;
			w12.Expand = false;
			w12.Fill = false;
			w1.Add (this.Dialog);
			this.Frame.Add (w1);
			this.Add (this.Frame);
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 800;
			this.DefaultHeight = 225;
			this.Show ();
			this.ErrorExpander.Activated += new global::System.EventHandler (this.OnErrorExpanderActivated);
		}
	}
}
