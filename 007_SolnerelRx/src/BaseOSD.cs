/*
 * Writes an audit trail of user interaction for on-screen display windows built on GTK. Subclasses
 * implement AttachHandlersForAudit to hook widget events to PrintAuditHandler. That handler turns
 * the sender and the event arguments into text and logs one raw line with the fields separated by
 * pipes. LoadDesignerFile is a separate helper that reads a designer .ui file and returns the
 * native handle of the object named after the class. A subclass can pass that handle to the IntPtr
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppAndDevice;
using Solnerel.Rx.PersistentSettings;
using Solnerel.Types;
using Gtk;
using KVM.Types;
using NLog;

namespace Solnerel.Rx
{
    public abstract class BaseOSD : Window
    {
        /// <summary>
        /// Subfolder of Program.LocalDir where LoadDesignerFile expects the designer files.
        /// </summary>
        private const string UIFilesFolder = "UI files";

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        protected BaseOSD(IntPtr raw) : base(raw)
        {
        }

        protected BaseOSD(WindowType type) : base(type)
        {
        }

        protected BaseOSD(string title) : base(title)
        {
        }
        /// <summary>
        /// Subclasses wire their widgets' signals to PrintAuditHandler here, passing an action
        /// label for each one.
        /// </summary>
        protected abstract void AttachHandlersForAudit();

        /// <summary>
        /// Both the file name and the object id come from className, so a class named X needs "UI
        /// files/X.ui" containing a top-level object with id X.
        /// </summary>
        internal static IntPtr LoadDesignerFile(string className, Builder builder)
        {
            builder.AddFromFile(Path.Combine(Program.LocalDir, UIFilesFolder, $"{className}.ui"));
            return builder.GetRawObject(className);
        }

        /// <summary>
        /// The result has the form "[OSDAudit] | sender | action | event". eventAction is inserted
        /// as given.
        /// </summary>
        internal void PrintAuditHandler(object sender, EventArgs args, string eventAction)
        {
            string senderInformation = GetSenderInformation(sender);
            string eventInformation = GetEventInformation(args);
            Log.InfoRaw($"[OSDAudit] | {senderInformation} | {eventAction} | {eventInformation}");
        }

        /// <summary>
        /// Each listed GTK argument type is formatted by its own ExtendedMethodForOSDLogs
        /// extension. Any other type, including a null args that matches no type pattern, falls to
        /// the default arm, which interpolates args itself.
        /// </summary>
        private string GetEventInformation(EventArgs args)
        {
            string eventInformation = args switch
            {
                KeyPressEventArgs eventArgs => eventArgs.ExtendedMethodForOSDLogs(),
                MotionNotifyEventArgs eventArgs => eventArgs.ExtendedMethodForOSDLogs(),
                KeyReleaseEventArgs eventArgs => eventArgs.ExtendedMethodForOSDLogs(),
                SwitchPageArgs eventArgs => eventArgs.ExtendedMethodForOSDLogs(),
                ButtonPressEventArgs eventArgs => eventArgs.ExtendedMethodForOSDLogs(),
                ButtonReleaseEventArgs eventArgs => eventArgs.ExtendedMethodForOSDLogs(),
                FocusInEventArgs eventArgs => eventArgs.ExtendedMethodForOSDLogs(),
                _ => $"Event argument of type {args}"
            };

            return eventInformation;
        }

        /// <summary>
        /// The case order matters because of GTK inheritance. CheckButton derives from Button,
        /// ComboBoxText from ComboBox and SpinButton from Entry, so each subclass is tested before
        /// its base. Otherwise the base case would catch it and the specific details would be lost.
        /// </summary>
        private string GetSenderInformation(object sender)
        {
            string senderInformation = string.Empty;

            switch (sender)
            {
                case CheckButton senderCheckButton:
                    senderInformation = $"CheckButton {senderCheckButton.GetId()}, Description: {(!string.IsNullOrWhiteSpace(senderCheckButton.Label) ? senderCheckButton.Label : "None")}. Is Active: {senderCheckButton.Active}";
                    break;
                case SpinButton senderSpinButton:
                    // Value is a number, so concatenating it with an empty string yields its text
                    // form for the description.
                    senderInformation = $"SpinButton {senderSpinButton.GetId()}, Description: {(!string.IsNullOrWhiteSpace(string.Empty + senderSpinButton.Value) ? string.Empty + senderSpinButton.Value : "None")}.";
                    break;
                case TextView senderTextView:
                    senderInformation = $"TextView {senderTextView.GetId()}, Description: {(!string.IsNullOrWhiteSpace(senderTextView.Buffer.Text) ? senderTextView.Buffer.Text : "None")}.";
                    break;
                case Image senderImage:
                    senderInformation = $"Image {senderImage.GetId()}, Description: {(!string.IsNullOrWhiteSpace(senderImage.TooltipText) ? senderImage.TooltipText : "None")}.";
                    break;
                case Button senderButton:
                    senderInformation = $"Button {senderButton.GetId()}, Description: {(!string.IsNullOrWhiteSpace(senderButton.Label) ? senderButton.Label : "None")}.";
                    break;
                case ComboBoxText senderComboBoxText:
                    senderInformation = $"ComboBoxText {senderComboBoxText.GetId()}, Description: {(!string.IsNullOrWhiteSpace(senderComboBoxText.ActiveText) ? senderComboBoxText.ActiveText : "None")}.";
                    break;
                case ComboBox comboBox:
                    // on one line this returned null, so we must do it in two it seems
                    ListStore model = comboBox.Model as ListStore;

                    // Reads column 0 of every row into a list in row order, so that the Active
                    // index can be mapped to a row's text.
                    bool hasFistIter = model.GetIterFirst(out TreeIter iterForComboBox);
                    List<string> modelContent = new();
                    while (hasFistIter)
                    {
                        modelContent.Add(model.GetValue(iterForComboBox, 0) as string);
                        hasFistIter = model.IterNext(ref iterForComboBox);
                    }

                    // Active is -1 when nothing is selected, and the bounds check turns that into
                    // null and so "None". For example, rows "A" and "B" with Active 1 give "B".
                    string activeContent = comboBox.Active >= 0 && comboBox.Active < modelContent.Count ? modelContent[comboBox.Active] : null;
                    senderInformation = $"ComboBox {comboBox.GetId()}, Description: {(!string.IsNullOrWhiteSpace(activeContent) ? activeContent : "None")}.";
                    break;
                case Entry senderEntry:
                    // When Visibility is false the entry is showing masked text, so its content is
                    // replaced by "None" rather than logged.
                    senderInformation = senderEntry.Visibility ? 
                        $"Entry {senderEntry.GetId()}, Description: {(!string.IsNullOrWhiteSpace(senderEntry.Text) ? senderEntry.Text : "None")}." 
                        : $"Entry {senderEntry.GetId()}, Description: None."; 
                    break;
                case IconView senderIconView:

                    // Only the first selected item is described, even if several are selected.
                    if (senderIconView.SelectedItems.Length != 0) 
                    {
                        TreePath selectedPath1 = senderIconView.SelectedItems[0];
                        ITreeModel treeModel2 = senderIconView.Model;
                        
                        // If the path no longer resolves to a row, the method leaves the switch
                        // and returns an empty description.
                        if (!treeModel2.GetIter(out TreeIter iter2, selectedPath1))
                            break;
                        int colNum = treeModel2.NColumns;

                        // The column count of the model selects how to read the row. With 2
                        // columns, column 0 holds an RxDisplayOutputId. With 3, column 1 holds a
                        // stream id and column 2 a transmitter name. With 6, column 2 holds a
                        // stream name, column 1 a transmitter name and column 4 a connectable
                        // flag.
                        switch (colNum)
                        {
                            case 2 :
                                RxDisplayOutputId displayOutputId = (RxDisplayOutputId)treeModel2.GetValue(iter2, 0);
                                senderInformation = $"IconView {senderIconView.GetId()}, " + $"RxDisplayOutputId: {displayOutputId}.";
                                break;
                            case 3:
                                string selectedStreamId = treeModel2.GetValue(iter2, 1) as string;
                                string selectedTransmitterName = treeModel2.GetValue(iter2, 2) as string;
                                senderInformation = $"IconView {senderIconView.GetId()}, TransmitterId: " + $" {(!string.IsNullOrWhiteSpace(selectedStreamId) ? selectedStreamId : "None")}. TransmitterName: " + $" {(!string.IsNullOrWhiteSpace(selectedTransmitterName) ? selectedTransmitterName : "None")}.";
                                break;
                            case 6:
                                string selectedStreamName = treeModel2.GetValue(iter2, 2) as string;
                                string selectedTransName = treeModel2.GetValue(iter2, 1) as string;
                                // The null-conditional ToString gives null for an empty cell,
                                // which the check below turns into "None".
                                string? connectable = treeModel2.GetValue(iter2, 4)?.ToString();
                                senderInformation = $"IconView {senderIconView.GetId()}, StreamName: " + $" {(!string.IsNullOrWhiteSpace(selectedStreamName) ? selectedStreamName : "None")}. TransmitterName: " + $" {(!string.IsNullOrWhiteSpace(selectedTransName) ? selectedTransName : "None")}. TransmitterIsConnectable: " + $"{(!string.IsNullOrWhiteSpace(connectable) ? connectable : "None")}.";
                                break;
                            default:
                                senderInformation = $"IconView {senderIconView.GetId()}, Description: detailed description not implemented. | ";
                                break;
                        }
                    }
                    else
                    {
                        senderInformation = $"IconView {senderIconView.GetId()}, Description: None. | ";
                    }

                    break;
                case Notebook senderNotebook:
                    // Describes the notebook by the Name of the widget on its current page.
                    string currentPageName = !string.IsNullOrWhiteSpace(senderNotebook.CurrentPageWidget.Name) ? senderNotebook.CurrentPageWidget.Name : "None";
                    senderInformation = $"Notebook {senderNotebook.GetId()}, Description: {currentPageName}.";
                    break;
                default:
                    // Anything unmatched is split into a generic Widget, logged with its runtime
                    // type and id, and a non-widget object, logged with its type only.
                    switch (sender)
                    {
                        case Widget senderWidget:
                            senderInformation = $"Unkown widget {senderWidget.GetType().Name} of name {senderWidget.GetId()} was used.";
                            break;
                        default:
                            senderInformation = $"Unkown object of type {sender.GetType().Name} with unkown name was used.";
                            break;
                    }

                    break;
            }

            return senderInformation;
        }
    }
}
