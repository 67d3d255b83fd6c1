namespace Solnerel.Rx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using AppAndDevice;
    using Solnerel.Device;
    using Solnerel.Device.SharedResources;
    using Gtk;
    using NLog;
    using static LogHelper;

    /// <summary>
    /// Static class, which offers special methods around gtk application.
    /// </summary>
    public static class GtkHelper
    {
        /// <summary>
        /// The logger of the class.
        /// </summary>
        private static readonly LoggerExt Log = new (LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Holds the button images for animation.
        /// </summary>
        private static readonly Dictionary<string, Image> ButtonImagesByButtonName = new (5);

        /// <summary>
        /// Return the identification of a Gtk widget.
        /// </summary>
        /// <param name="handle">the handle of the widget</param>
        /// <returns>return identification of widget</returns>
        [DllImport("/usr/lib/libgtk-3.so.0", EntryPoint = "gtk_buildable_get_name", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr gtk_buildable_get_name(IntPtr handle);

        /// <summary>
        /// Return the identification of a Gtk widget.
        /// </summary>
        /// <param name="widget">the widget</param>
        /// <returns>return identification of widget</returns>
        public static string GetId(this Widget widget)
        {
            // A widget loaded by a Gtk builder has a buildable name; otherwise the widget name is
            // used. A null widget gives a zero handle here and then fails on the Name lookup.
            return Marshal.PtrToStringAnsi(gtk_buildable_get_name(widget?.Handle ?? IntPtr.Zero)) ?? widget.Name;
        }

        /// <summary>
        /// Sets the button animation.
        /// </summary>
        /// <param name="button">The button.</param>
        /// <param name="sensitive">Override the sensitiveness of the button.</param>
        public static void StartAnimation(this Button button, bool sensitive = false)
        {
            UIManager.ScheduleOnMainThread(() =>
            {
                // The lock keeps start and stop of animations for different buttons from changing
                // the saved-image table at the same time.
                lock (ButtonImagesByButtonName)
                {
                    // Save old image
                    ButtonImagesByButtonName[button.GetId()] = button.Image as Image;

                    // Set new image
                    button.Image = new Image(Images.Spinner.Path);
                    // By default the button is made insensitive while the spinner runs, so it
                    // cannot be clicked twice.
                    button.Sensitive = sensitive;

                    // Center the new image
                    ApplyTheme(button, ApplyCenterChildTheme);
                }
            });
        }

        /// <summary>
        /// Stops the button animation and restore the prior image if available.
        /// </summary>
        /// <param name="button">The button.</param>
        /// <param name="sensitive">If set to <c>true</c>, then button sensitive (default:true).</param>
        public static void StopAnimation(this Button button, bool sensitive = true)
        {
            UIManager.ScheduleOnMainThread(() =>
            {
                lock (ButtonImagesByButtonName)
                {
                    // Restore old image or remove the new one.
                    button.Image = ButtonImagesByButtonName.FirstOrDefault(p => p.Key == button.GetId()).Value;
                    button.Sensitive = sensitive;

                    // Remove the reference to the prior image
                    ButtonImagesByButtonName.Remove(button.GetId());

                    // Center the old image
                    ApplyTheme(button, ApplyCenterChildTheme);
                }
            });
        }

        /// <summary>
        /// Applies the box theme.
        /// </summary>
        /// <param name="window">The window to apply theme to.</param>
        public static void ApplyTheme(this Window window)
        {
            if (window == null)
            {
                return;
            }

            foreach (var widget in window.AllChildren)
            {
                if (widget == null)
                {
                    LogNullChild(window);
                    continue;
                }

                ApplyTheme(widget as Widget);
                // Buttons are themed by ApplyTheme(Widget) and their children again through the
                // container pass, so nested widgets are covered at every depth.
                ApplyTheme(widget as Container, ApplyTheme);
            }
        }

        /// <summary>
        /// Find all children of type.
        /// </summary>
        /// <typeparam name="T">Typ of child to find.</typeparam>
        /// <param name="container">The parent container to find children in.</param>
        /// <returns>The list of children found.</returns>
        public static List<T> FindChildrenOfType<T>(this Container container) where T : Widget
        {
            List<T> typesFound = new ();

            if (container == null)
            {
                return typesFound;
            }

            foreach (var widget in container.AllChildren)
            {
                if (widget == null)
                {
                    LogNullChild(container);
                    continue;
                }

                // Exact type match only: subclasses of T, e.g. a CheckButton when searching for
                // Button, are not returned.
                if (widget.GetType() == typeof(T))
                {
                    typesFound.Add(widget as T);
                }

                // Non-container children are passed as null, and the null container gives an empty
                // list, which ends the recursion.
                typesFound.AddRange(FindChildrenOfType<T>(widget as Container));
            }

            return typesFound;
        }

        /// <summary>
        /// Applies the box theme.
        /// </summary>
        /// <param name="container">The container to apply theme to.</param>
        /// <param name="method">The method which should be executed.</param>
        public static void ApplyTheme(this Container container, Action<Widget> method)
        {
            if (container == null || method == null)
            {
                return;
            }

            foreach (var widget in container.AllChildren)
            {
                if (widget == null)
                {
                    LogNullChild(container);
                    continue;
                }

                method.Invoke(widget as Widget);
                ApplyTheme(widget as Container, method);
            }
        }

        /// <summary>
        /// Applies the box theme.
        /// </summary>
        /// <param name="widget">The widget to apply theme to.</param>
        public static void ApplyTheme(this Widget widget)
        {
            // Implement an exception for app user level widget colorisation. Will never be used in another way.
            if (widget is CheckButton c)
            {
                ApplyTheme(c, ApplyLeftChildTheme);
                return;
            }

            if (widget is not Button b)
            {
                return;
            }

            ApplyTheme(b, ApplyCenterChildTheme);

            b.Valign = Align.Center;
            b.Halign = Align.Center;
        }

        /// <summary>
        /// Selects the notebook tab with the given index by stepping through the pages.
        /// </summary>
        /// <param name="notebook">The notebook.</param>
        /// <param name="tabIndex">Notebook tab index.</param>
        public static void SelectTab(this Notebook notebook, int tabIndex)
        {
            // Out-of-range indexes and the already selected tab are ignored silently.
            if (notebook == null || tabIndex < 0 || notebook.NPages <= tabIndex || notebook.CurrentPage == tabIndex)
            {
                return;
            }

            // With no current page the tab can be set directly.
            if (notebook.CurrentPage == -1)
            {
                notebook.CurrentPage = tabIndex;
                return;
            }

            // A hidden page cannot be selected, so the target page is made visible before stepping
            // through the tabs.
            notebook.GetNthPage(tabIndex).Show();

            // Stepping one page at a time raises page-switch events for every tab in between; the
            // -1 check ends the loop if the notebook loses its current page.
            while (notebook.CurrentPage != tabIndex && notebook.CurrentPage != -1)
            {
                if (notebook.CurrentPage > tabIndex)
                {
                    notebook.PrevPage();
                }
                else
                {
                    notebook.NextPage();
                }
            }
        }

        /// <summary>
        /// Returns the max width of the given labels.
        /// </summary>
        /// <param name="collection">Labels collection.</param>
        /// <returns>Max width of given labels or -1 if error occurred.</returns>
        public static int GetMaxWidth(ICollection<Label> collection)
        {
            // An empty collection throws from Max; only a null collection gives -1.
            return collection == null ? -1 : collection.Max(l =>
            {
                l.Layout.GetPixelSize(out var width, out _);
                return width;
            });
        }

        /// <summary>
        /// Fins the first child of specified type.
        /// </summary>
        /// <typeparam name="T">The type to find.</typeparam>
        /// <param name="container">The container to find the child in.</param>
        /// <returns>The first child of specified type container contains otherwise returns null.</returns>
        public static T FindFirstChild<T>(Container container)
        {
            if (container == null)
            {
                return default;
            }

            var type = typeof(T);

            foreach (var widget in container.AllChildren)
            {
                if (widget == null)
                {
                    LogNullChild(container);
                    continue;
                }

                if (widget.GetType() == type)
                {
                    // Like FindChildrenOfType this matches the exact type only, and the search is
                    // depth first, so the first match in tree order wins.
                    return (T)Convert.ChangeType(widget, type);
                }

                var result = FindFirstChild<T>(widget as Container);

                if (result != null)
                {
                    return result;
                }
            }

            return default;
        }

        /// <summary>
        /// Finds the child by name.
        /// </summary>
        /// <typeparam name="T">Type of return element to find.</typeparam>
        /// <param name="container">The container to find in.</param>
        /// <param name="name">The name of the searched child.</param>
        /// <returns>The child which was found otherwise returns null.</returns>
        public static T FindChildByName<T>(Container container, string name)
        {
            if (container == null || string.IsNullOrWhiteSpace(name))
            {
                return default;
            }

            var type = typeof(T);

            // Children, unlike AllChildren elsewhere, excludes internal children, so widgets only
            // reachable through them are not found.
            foreach (Widget child in container.Children)
            {
                if (child == null)
                {
                    LogNullChild(container);
                    continue;
                }

                // Both the exact type and the buildable name or widget name must match.
                if (child.GetType() == type && child.GetId() == name)
                {
                    return (T)Convert.ChangeType(child, type);
                }

                var result = FindChildByName<T>(child as Container, name);

                if (result != null)
                {
                    return result;
                }
            }

            return default;
        }

        /// <summary>
        /// Fins the first parent of specified type.
        /// </summary>
        /// <typeparam name="T">The type to find.</typeparam>
        /// <param name="widget">The container to find the child in.</param>
        /// <returns>The first child of specified type container contains otherwise returns null.</returns>
        public static T FindFirstParent<T>(Widget widget)
        {
            if (widget == null)
            {
                return default;
            }

            var type = typeof(T);
            var parent = widget.Parent;

            // Only exact type matches count; the search walks up until a match or the top of the
            // tree, where a null parent ends it.
            if (parent?.GetType() == type)
            {
                return (T)Convert.ChangeType(parent, type);
            }

            var result = FindFirstParent<T>(parent);

            if (result != null)
            {
                return result;
            }

            return default;
        }

        /// <summary>
        /// Represents the extended method for Gtk keyreleaseeventargs.
        /// It prints the complete KeyReleaseEventArgs for OSD logging proposes.
        /// </summary>
        /// <param name="keyReleaseEventArgs">The keyboard release event arguments</param>
        /// <returns>Returns the string of the extended attributes value</returns>
        public static string ExtendedMethodForOSDLogs(this KeyReleaseEventArgs keyReleaseEventArgs)
        {
            var eventInstance = keyReleaseEventArgs.Event;

            // Event properties are 'Read-Only'
            return $"{nameof(eventInstance.Group)} = {eventInstance.Group}, {nameof(eventInstance.HardwareKeycode)} = {eventInstance.HardwareKeycode},{nameof(eventInstance.Key)} = {eventInstance.Key}, {nameof(eventInstance.KeyValue)} = {eventInstance.KeyValue}, {nameof(eventInstance.State)} = {eventInstance.State}, {nameof(eventInstance.Time)} = {eventInstance.Time}";
        }

        /// <summary>
        /// Represents the extended method for Gtk keypresseventargs.
        /// It prints the complete KeyPressEventArgs for OSD logging proposes.
        /// </summary>
        /// <param name="keyPressEventArgs">The keyboard press event arguments</param>
        /// <returns>Returns the string of the extended attributes value</returns>
        public static string ExtendedMethodForOSDLogs(this KeyPressEventArgs keyPressEventArgs)
        {
            var eventInstance = keyPressEventArgs.Event;

            // Event properties are 'Read-Only'
            return $"{nameof(eventInstance.Group)} = {eventInstance.Group}, {nameof(eventInstance.HardwareKeycode)} = {eventInstance.HardwareKeycode}," +
                $"{nameof(eventInstance.Key)} = {eventInstance.Key}, {nameof(eventInstance.KeyValue)} = {eventInstance.KeyValue}, {nameof(eventInstance.State)} = {eventInstance.State}," +
                $" {nameof(eventInstance.Time)} = {eventInstance.Time}";
        }

        /// <summary>
        /// Represents the extended method for Gtk motionnotifyeventargs.
        /// It prints the complete MotionNotifyEventArgs for OSD logging proposes.
        /// </summary>
        /// <param name="motionNotifyEventArgs">The motion notify event arguments</param>
        /// <returns>Returns the string of the extended attributes value</returns>
        public static string ExtendedMethodForOSDLogs(this MotionNotifyEventArgs motionNotifyEventArgs)
        {
            var eventInstance = motionNotifyEventArgs.Event;

            // Event properties are 'Read-Only'
            return $"{nameof(eventInstance.Device)} = {eventInstance.Device}, {nameof(eventInstance.IsHint)} = {eventInstance.IsHint}," +
                $"{nameof(eventInstance.State)} = {eventInstance.State}, {nameof(eventInstance.Time)} = {eventInstance.Time}, {nameof(eventInstance.X)} = {eventInstance.X}," +
                $" {nameof(eventInstance.XRoot)} = {eventInstance.XRoot},  {nameof(eventInstance.Y)} = {eventInstance.Y}, {nameof(eventInstance.YRoot)} = {eventInstance.YRoot}," +
                $"{nameof(eventInstance.Axes)} =  {string.Join(", ", eventInstance.Axes?.Select(a => a.ToString()) ?? new List<string>())}";
        }

        /// <summary>
        /// Represents the extended method for Gtk buttonpresseventargs.
        /// It prints the complete ButtonPressEventArgs for OSD logging proposes.
        /// </summary>
        /// <param name="buttonPressEventArgs">The button press event arguments</param>
        /// <returns>Returns the string of the extended attributes value</returns>
        public static string ExtendedMethodForOSDLogs(this ButtonPressEventArgs buttonPressEventArgs)
        {
            var eventInstance = buttonPressEventArgs.Event;

            // Event properties are 'Read-Only'
            return $"{nameof(eventInstance.Device)} = {eventInstance.Device}, {nameof(eventInstance.Button)} = {eventInstance.Button}," +
                $"{nameof(eventInstance.State)} = {eventInstance.State}, {nameof(eventInstance.Time)} = {eventInstance.Time}, {nameof(eventInstance.X)} = {eventInstance.X}," +
                $" {nameof(eventInstance.XRoot)} = {eventInstance.XRoot},  {nameof(eventInstance.Y)} = {eventInstance.Y}, {nameof(eventInstance.YRoot)} = {eventInstance.YRoot}," +
                $"{nameof(eventInstance.Axes)} = {string.Join(", ", eventInstance.Axes?.Select(a => a.ToString()) ?? new List<string>())}";
        }

        /// <summary>
        /// Represents the extended method for Gtk switchpageargs.
        /// It prints the complete SwitchPageArgs for OSD logging proposes.
        /// </summary>
        /// <param name="switchPageArgs">The switch page event arguments</param>
        /// <returns>Returns the string of the extended attributes value</returns>
        public static string ExtendedMethodForOSDLogs(this SwitchPageArgs switchPageArgs)
        {
            var eventInstance = switchPageArgs;

            // Event properties are 'Read-Only'
            return $"{nameof(eventInstance.Page)} = {eventInstance.Page}, {nameof(eventInstance.PageNum)} = {eventInstance.PageNum}";
        }

        /// <summary>
        /// Represents the extended method for Gtk buttonreleaseeventargs.
        /// It prints the complete ButtonReleaseEventArgs for OSD logging proposes.
        /// </summary>
        /// <param name="buttonReleaseEventArgs">The button release event arguments</param>
        /// <returns>Returns the string of the extended attributes value</returns>
        public static string ExtendedMethodForOSDLogs(this ButtonReleaseEventArgs buttonReleaseEventArgs)
        {
            var eventInstance = buttonReleaseEventArgs.Event;

            // Event properties are 'Read-Only'
            return $"{nameof(eventInstance.Device)} = {eventInstance.Device}, {nameof(eventInstance.Button)} = {eventInstance.Button}," +
                $"{nameof(eventInstance.State)} = {eventInstance.State}, {nameof(eventInstance.Time)} = {eventInstance.Time}, {nameof(eventInstance.X)} = {eventInstance.X}," +
                $" {nameof(eventInstance.XRoot)} = {eventInstance.XRoot},  {nameof(eventInstance.Y)} = {eventInstance.Y}, {nameof(eventInstance.YRoot)} = {eventInstance.YRoot}," +
                $"{nameof(eventInstance.Axes)} = {string.Join(", ", eventInstance.Axes?.Select(a => a.ToString()) ?? new List<string>())}";
        }

        /// <summary>
        /// Represents the extended method for Gtk focusineventargs.
        /// It prints the complete FocusInEventArgs for OSD logging proposes.
        /// </summary>
        /// <param name="focusInEventArgs">The focus in event arguments</param>
        /// <returns>Returns the string of the extended attributes value</returns>
        public static string ExtendedMethodForOSDLogs(this FocusInEventArgs focusInEventArgs)
        {
            var eventInstance = focusInEventArgs.Event;

            // Event properties are 'Read-Only'
            return $"{nameof(eventInstance.In)} = {eventInstance.In}";
        }

        /// <summary>
        /// Prints all children.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="level">The current child level.</param>
        /// <param name="previousStringBuilder">The previous string builder.</param>
        /// <returns>Returns the extended parent info.</returns>
        public static string PrintAllChildren(Container container, int level = default, StringBuilder previousStringBuilder = null)
        {
            previousStringBuilder ??= new StringBuilder();
            // Each nesting level adds four spaces of indentation; for example a widget inside two
            // containers is written with eight spaces.
            previousStringBuilder.AppendLine($"{new string(' ', level)}{container}");

            foreach (var widget in container.AllChildren)
            {
                if (widget == null)
                {
                    LogNullChild(container);
                    continue;
                }

                var childContainer = widget as Container;
                if (childContainer != null)
                {
                    PrintAllChildren(childContainer, level + 4, previousStringBuilder);
                    continue;
                }

                previousStringBuilder.AppendLine($"{new string(' ', level + 4)}{widget}");
            }

            return previousStringBuilder.ToString();
        }

        /// <summary>
        /// Applies the theme for the widget (is used within <see cref="ApplyTheme(Container, Action{Widget})"/>).
        /// </summary>
        /// <param name="widget">The widget.</param>
        private static void ApplyLeftChildTheme(this Widget widget)
        {
            if (widget is Label l)
            {
                l.Justify = Justification.Left;

                l.Margin = 2;
            }
        }

        /// <summary>
        /// Applies the theme for the widget (is used within <see cref="ApplyTheme(Container, Action{Widget})"/>).
        /// </summary>
        /// <param name="widget">The widget.</param>
        private static void ApplyCenterChildTheme(this Widget widget)
        {
            if (widget is not Label l)
            {
                if (widget is not Image image)
                {
                    return;
                }

                image.Valign = Align.Center;
                image.Halign = Align.Center;

                image.Xpad = 2;

                return;
            }

            l.Valign = Align.Center;
            l.Halign = Align.Center;

            l.Justify = Justification.Center;

            l.Xpad = 2;
        }

        /// <summary>
        /// Used for logging of widget information when parent invalid.
        /// </summary>
        /// <param name="widget">The widget.</param>
        private static void LogNullChild(this Widget widget)
        {
            if (widget != null)
            {
                // The path runs from the topmost parent down to this widget, e.g.
                // window->box->frame.
                var logMessage = $"[GTK] A child of the following object is null:{Environment.NewLine}{widget.GetParentFamilyBranch()}";
                Log.Debug(logMessage);
            }
        }

        /// <summary>
        /// Gets the parent family branch.
        /// </summary>
        /// <param name="widget">The widget to get the parent family branch from.</param>
        /// <returns>The parent family branch of this widget.</returns>
        private static string GetParentFamilyBranch(this Widget widget)
        {
            var parent = widget.Parent;
            var branch = widget.GetId();

            while (parent != null)
            {
                branch = $"{parent.GetId()}->{branch}";
                parent = parent.Parent;
            }

            return branch;
        }
    }
}
