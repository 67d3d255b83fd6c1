/*
 * Base for modal GTK dialogs built from a designer file. The constructor loads the layout, applies
 * the title and message data, hides the window and forwards key, button and motion input to the
 * owning main window. A subclass must call Configure with its button box and title label.
 * Configure creates one button per configured response, finds the buttons again by their stock
 * labels, and only then replaces those labels with localized texts. Show makes the dialog modal,
 * moves the pointer inside it and can start a 100 ms poll that destroys the dialog once a shared
 * closability flag turns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NLog;
using AppAndDevice;
using Gdk;
using Gtk;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
  public abstract class BaseDialog : BaseOSD
  {
    /// <summary>
    /// Defaults to Close but is overwritten by the constructor argument; ConfigureButtons reads it
    /// when Configure runs.
    /// </summary>
    private readonly ButtonsType buttonType = ButtonsType.Close;
    /// <summary>
    /// Filled by ConfigureButtons as (stock label, response) pairs, in the order the buttons are
    /// added to the box.
    /// </summary>
    private IList<(string, ResponseType)> buttonsConfiguration;
    /// <summary>
    /// Replaced by the subclass's box in Configure; Dispose walks this box to detach the click
    /// handlers.
    /// </summary>
    private HButtonBox buttonBox = new HButtonBox();
    /// <summary>
    /// One-shot timer that CheckAutoCloseChange re-arms; created at most once, by the first Show
    /// call that passes a closability dictionary.
    /// </summary>
    private System.Threading.Timer autoCloseTimer;
    /// <summary>
    /// 0 until Dispose first runs, then 1; swapped atomically so the cleanup happens once.
    /// </summary>
    private int isDisposed;

    protected ResponseType ResponseType { get; set; } = ResponseType.None;

    /// <summary>
    /// When set, this dialog is presented again whenever another dialog is shown,
    /// so that it stays on top of the other dialogs.
    /// </summary>
    public bool KeepOnTop
    {
      get; set;
    }

    private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

    protected BaseDialog(
      string className,
      BaseWindow windowParent,
      string title,
      string description,
      string details = null,
      MessageType messageType = MessageType.Info,
      ButtonsType buttonType = ButtonsType.Close,
      Widget defaultFocusWidget = null)
      : base(LoadDesignerFile(className, windowParent.Builder))
    {
      // The "custom" style class is copied from the parent, and Configure copies it on to each
      // button, so all of them share the same styling.
      if (windowParent.StyleContext.HasClass("custom"))
      {
        StyleContext.AddClass("custom");
      }
      this.MainWindow = windowParent;
      Title = title;

      this.Description = description;
      this.Details = details;

      this.MessageType = messageType;
      this.buttonType = buttonType;
      TypeHint = WindowTypeHint.Dialog;
      TransientFor = windowParent;

      // No buttons exist yet at this point, so all five properties are null and this call changes
      // nothing; the call in Configure sets the texts.
      UpdateButtons();
      // Autoconnect runs before AttachHandlersForAudit, so builder-bound fields a subclass uses
      // there are already set.
      windowParent.Builder.Autoconnect(this);
      this.ReloadAllStrings();
      Child?.ShowAll();
      // The dialog starts hidden and becomes visible only through Show.
      Hide();

      this.DefaultFocusWidget = defaultFocusWidget;

      KeyReleaseEvent += KeyReleaseEventHandler;
      ButtonReleaseEvent += ButtonReleaseEventHandler;
      MotionNotifyEvent += MotionNotifyEventHandler;
      DeleteEvent += this.OnDeleteEvent;
      Shown += this.OnShown;
      AttachHandlersForAudit();
    }

    public Button OkButton { get; private set; }
    public Button CancelButton { get; private set; }
    public Button YesButton { get; private set; }
    public Button NoButton { get; private set; }
    public Button CloseButton { get; private set; }

    public Widget DefaultFocusWidget { get; set; }

    protected bool IsClosing { get; private set; }

    protected BaseWindow MainWindow { get; }
    protected string Description { get; }
    protected string Details { get; }
    protected MessageType MessageType { get; }

    /// <summary>
    /// Hides the base Show so that a plain call still goes through the modal path, without
    /// auto-close polling.
    /// </summary>
    public new void Show()
    {
      this.Show(null, BaseWindow.AutoCloseDialog.None);
    }

    internal void Show(
      Dictionary<BaseWindow.AutoCloseDialog, bool> closabilityByDialog,
      BaseWindow.AutoCloseDialog autoCloseDialog)
    {
      // Makes the dialog modal, focuses DefaultFocusWidget and clamps the pointer into the
      // dialog's extent. The pointer position, read relative to the main window, is compared with
      // the dialog's root origin plus its width and height. For example, with rootX 100 and width
      // 400, a pointer x of 50 becomes 100 and 600 becomes 500. All pointer devices are warped
      // only when a coordinate changed.
      Modal = true;
      base.Show();
      Window.Cursor = new Cursor(CursorType.LeftPtr);

      this.DefaultFocusWidget?.GrabFocus();

      var hasCursorDevice = Display.ListDevices().Where(d => d.HasCursor).First();

      MainWindow.Window.GetDevicePosition(hasCursorDevice, out var relativeX, out var relativeY, out var modifiers);

      int rootX, rootY;
      Window.GetRootOrigin(out rootX, out rootY);

      var newX = relativeX;
      var newY = relativeY;

      if (relativeX < rootX)
      {
        newX = rootX;
      }
      else if (relativeX > (rootX + this.Window.Width))
      {
        newX = (rootX + this.Window.Width);
      }
      if (relativeY < rootY)
      {
        newY = rootY;
      }
      else if (relativeY > rootY + this.Window.Height)
      {
        newY = rootY + this.Window.Height;
      }

      if ((newX != relativeX) || (newY != relativeY))
      {
        Display.ListDevices().Where(d => d.HasCursor).ForEach(d => d.Warp(this.Screen, newX, newY));
      }

      // Polling starts 100 ms after showing and only when no timer exists yet, so repeated Show
      // calls add no extra timers.
      if (closabilityByDialog != null && autoCloseTimer == null)
      {
        var state = (closabilityByDialog, autoCloseDialog);
        this.autoCloseTimer = new System.Threading.Timer(
          this.CheckAutoCloseChange,
          state,
          TimeSpan.FromMilliseconds(100),
          System.Threading.Timeout.InfiniteTimeSpan);
      }
    }

    /// <summary>
    /// Maps the clicked button to ResponseType by reference; a sender that matches none leaves
    /// ResponseType as it was. IsClosing is set before Close, so it is already true for anything
    /// Close triggers.
    /// </summary>
    protected virtual void OnButtonClicked(object sender, EventArgs e)
    {
      var button = sender as Button;
      if (ReferenceEquals(button, OkButton))
      {
        this.ResponseType = ResponseType.Ok;
      }
      else if (ReferenceEquals(button, CancelButton))
      {
        this.ResponseType = ResponseType.Cancel;
      }
      else if (ReferenceEquals(button, YesButton))
      {
        this.ResponseType = ResponseType.Yes;
      }
      else if (ReferenceEquals(button, NoButton))
      {
        this.ResponseType = ResponseType.No;
      }
      else if (ReferenceEquals(button, CloseButton))
      {
        this.ResponseType = ResponseType.Close;
      }

      this.IsClosing = true;

      Close();
    }

    protected void Configure(HButtonBox buttonBox, Label windowTitle)
    {
      this.buttonBox = buttonBox;

      // Position this dialog in the centre of the screen.
      WindowPosition = WindowPosition.Center;
      // ButtonsType values without a case, such as None, produce an empty list and no buttons.
      ConfigureButtons(this.buttonType);
      foreach (var buttonConfiguration in this.buttonsConfiguration)
      {
        var dialogButton = new Button(buttonConfiguration.Item1);
        dialogButton.Image.Hide();
        dialogButton.Clicked += OnButtonClicked;
        if (StyleContext.HasClass("custom"))
        {
          dialogButton.StyleContext.AddClass("custom");
        }
        this.buttonBox.Add(dialogButton);
      }

      // The lookup relies on the labels still being stock ids; UpdateButtons below overwrites them
      // with localized text, so it must come after this.
      this.OkButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.Ok) as Button;
      this.CancelButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.Cancel) as Button;
      this.YesButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.Yes) as Button;
      this.NoButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.No) as Button;
      this.CloseButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.Close) as Button;
      windowTitle.Markup = "<span size=\"x-large\"><b>" + Title + "</b></span>";

      this.buttonBox.ShowAll();
      UpdateButtons();

      // Without an explicit focus widget, the first Button found among the children receives focus
      // in Show.
      if (this.DefaultFocusWidget == null)
      {
        Button defaultFocusWidget = this.FindFirstChild<Button>();
        this.DefaultFocusWidget = defaultFocusWidget;
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Exchange returns the previous value, so a second call, such as the delete event followed
      // by an explicit Dispose, returns here.
      if (System.Threading.Interlocked.Exchange(ref this.isDisposed, 1) == 1)
      {
        return;
      }

      if (disposing)
      {
        if (this.autoCloseTimer != null)
        {
          // Stops the timer before disposing it so no further callback gets scheduled.
          this.autoCloseTimer.Change(System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
          this.autoCloseTimer.Dispose();
        }

        // Every child must be a Button, since the cast throws otherwise.
        foreach (var child in this.buttonBox)
        {
          ((Button)child).Clicked -= OnButtonClicked;
        }

        KeyReleaseEvent -= KeyReleaseEventHandler;
        ButtonReleaseEvent -= ButtonReleaseEventHandler;
        MotionNotifyEvent -= MotionNotifyEventHandler;
        DeleteEvent -= this.OnDeleteEvent;
        Shown -= this.OnShown;
      }

      base.Dispose(disposing);
    }

    private void ConfigureButtons(ButtonsType buttons)
    {
      var configuration = new List<(string, ResponseType)>();

      switch (buttons)
      {
        case ButtonsType.Cancel:
          configuration.Add((Stock.Cancel, ResponseType.Cancel));
          break;
        case ButtonsType.Close:
          configuration.Add((Stock.Close, ResponseType.Close));
          break;
        case ButtonsType.Ok:
          configuration.Add((Stock.Ok, ResponseType.Ok));
          break;
        case ButtonsType.OkCancel:
          configuration.Add((Stock.Ok, ResponseType.Ok));
          configuration.Add((Stock.Cancel, ResponseType.Cancel));
          break;
        case ButtonsType.YesNo:
          configuration.Add((Stock.Yes, ResponseType.Yes));
          configuration.Add((Stock.No, ResponseType.No));
          break;
      }

      this.buttonsConfiguration = configuration;
    }

    private void UpdateButtons()
    {
      // get texts
      if (OkButton != null)
      {
        OkButton.Label = StringHelper.LoadString("Button_OK");
      }
      if (CancelButton != null)
      {
        CancelButton.Label = StringHelper.LoadString("Button_Cancel");
      }
      if (YesButton != null)
      {
        YesButton.Label = StringHelper.LoadString("Button_Yes");
      }
      if (NoButton != null)
      {
        NoButton.Label = StringHelper.LoadString("Button_No");
      }
      if (CloseButton != null)
      {
        CloseButton.Label = StringHelper.LoadString("Button_Close");
      }
    }

    /// <summary>
    /// The three input handlers pass the raw event on to the main window, so input on the dialog
    /// still reaches its processing.
    /// </summary>
    private void KeyReleaseEventHandler(object sender, KeyReleaseEventArgs e)
    {
      MainWindow.ProcessEvent(e.Event);
    }

    private void ButtonReleaseEventHandler(object sender, ButtonReleaseEventArgs e)
    {
      MainWindow.ProcessEvent(e.Event);
    }

    private void MotionNotifyEventHandler(object sender, MotionNotifyEventArgs e)
    {
      MainWindow.ProcessEvent(e.Event);
    }

    /// <summary>
    /// Closing the window through the window manager disposes the dialog.
    /// </summary>
    private void OnDeleteEvent(object sender, DeleteEventArgs e)
    {
      Dispose();
    }

    /// <summary>
    /// Runs after each show over all toplevel windows. Another BaseDialog with the same Title and
    /// Description is destroyed, so an identical message stays single. Any other BaseDialog with
    /// KeepOnTop, this one included, is presented again on the main thread after a 50 ms pause,
    /// which puts it above the newly shown dialog.
    /// </summary>
    private void OnShown(object sender, EventArgs e)
    {
      Gtk.Window.ListToplevels().ForEach(w =>
      {
        if (w is BaseDialog baseDialog)
        {
          if (!w.Equals(this) && w.Title == this.Title && baseDialog.Description == this.Description)
          {
            w.Destroy();
          }
          else if (baseDialog.KeepOnTop)
          {
            UIManager.ScheduleOnMainThread(() =>
            {
              System.Threading.Thread.Sleep(50);
              w.Present();
            });
          }
        }
      });
    }

    /// <summary>
    /// Timer callback on a pool thread; the state must have the tuple shape built in Show. When the
    /// dictionary maps this dialog's key to true, destruction is scheduled on the main thread and
    /// the timer is not re-armed. Otherwise the one-shot timer is set for another 100 ms, and a
    /// missing key counts as not closable.
    /// </summary>
    private void CheckAutoCloseChange(object state)
    {
      if (state is ITuple { Length: 2 } elements
        && elements[0] is Dictionary<BaseWindow.AutoCloseDialog, bool> closabilityByDialog
        && elements[1] is BaseWindow.AutoCloseDialog autoCloseDialog)
      {
        if (closabilityByDialog.TryGetValue(autoCloseDialog, out var isClosable) && isClosable)
        {
          UIManager.ScheduleOnMainThread(() => this.Destroy());
        }
        else
        {
          try
          {
            this.autoCloseTimer.Change(TimeSpan.FromMilliseconds(100), System.Threading.Timeout.InfiniteTimeSpan);
          }
          catch (ObjectDisposedException)
          {
            // The dialog was disposed while this callback ran; polling ends here.
          }
        }
      }
      else
      {
        // A state of any other shape ends the polling.
        this.autoCloseTimer.Dispose();
      }
    }
  }
}
