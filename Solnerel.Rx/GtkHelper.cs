/*
 * Widget-tree helpers shared by the styling and string-reloading code. They search down through
 * containers, or up through parents, for a widget of an exact type, optionally with a given name.
 * They also measure label widths and dump a container tree as text. Searches are depth-first and
 * return the first match, or the type's default when none is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device;
using AppAndDevice;
using Gdk;
using Gtk;

namespace Solnerel.Rx
{
    public static class GtkHelper
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// The states the Modify calls (ModifyBg, ModifyFg, ModifyBase, ModifyText) take: those up to Insensitive.
        /// </summary>
        public static readonly StateType[] ModifiableStates =
            ((StateType[])Enum.GetValues(typeof(StateType))).Where(state => state <= StateType.Insensitive).ToArray();

        /// <summary>
        /// Returns the widest label's laid-out text width in pixels, or -1 for a null collection.
        /// An empty collection makes Enumerable.Max throw.
        /// </summary>
        public static int GetMaxWidth(ICollection<Label> collection)
        {
            if (collection == null)
            {
                return -1;
            }
            return collection.Max((l) =>
            {
                l.Layout.GetPixelSize(out int width, out int _);
                return width;
            });
        }

        /// <summary>
        /// Walks AllChildren, which includes internal children, in pre-order: each child is tested
        /// before its own subtree, and the first match ends the walk. A non-container child
        /// recurses with null and returns default. Convert.ChangeType returns the child itself,
        /// because its type already equals T.
        /// </summary>
        public static T FindFirstChild<T>(this Container container)
        {
            if (container == null)
            {
                return default;
            }

            var searchedType = typeof(T);

            // Called on every level of the recursion, before AllChildren is read.
            GtkInternalIcon.EnsureRegistered();
            foreach (var child in container.AllChildren)
            {
                if (child.GetType() == searchedType)
                {
                    return (T)Convert.ChangeType(child, searchedType);
                }
                
                var result = FindFirstChild<T>(child as Container);
                if (result != null)
                {
                    return result;
                }
            }

            return default;
        }    
        
        /// <summary>
        /// Unlike FindFirstChild, this walks only the Children list, so internal children of
        /// composite widgets are not reached. Both the exact type and the Name must match. A null
        /// or blank name returns default without searching.
        /// </summary>
        public static T FindChildByName<T>(this Container container, string name)
        {
            if (container == null || string.IsNullOrWhiteSpace(name))
            {
                return default;
            }

            var searchedType = typeof(T);

            foreach (var child in container.Children)
            {
                if (child.GetType() == searchedType && child.Name == name)
                {
                    return (T)Convert.ChangeType(child, searchedType);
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
        /// Climbs the Parent chain one level per call. When a widget has no parent, the next call
        /// gets null and returns default.
        /// </summary>
        public static T FindFirstParent<T>(this Widget widget)
        {
            if (widget == null)
            {
                return default;
            }

            var searchedType = typeof(T);

            var parent = widget.Parent;
            if (parent?.GetType() == searchedType)
            {
                return (T)Convert.ChangeType(parent, searchedType);
            }

            var result = FindFirstParent<T>(parent);
            if (result != null)
            {
                return result;
            }

            return default;
        }

        /// <summary>
        /// Indents each nesting level by four more spaces and shares one StringBuilder across the
        /// recursion. A window holding a box with a label prints the window, then the box four
        /// spaces in, then the label eight spaces in.
        /// </summary>
        public static string PrintAllChildren(Container container, int level = 0, System.Text.StringBuilder previousStringBuilder = null)
        {
            if (previousStringBuilder == null)
            {
                previousStringBuilder = new System.Text.StringBuilder();
            }
            previousStringBuilder.AppendLine($"{new string(' ', level)}{container}");
            foreach (var child in container.AllChildren)
            {
                if (child is Container subContainer)
                {
                    PrintAllChildren(subContainer, level + 4, previousStringBuilder);
                }
                else
                {
                    previousStringBuilder.AppendLine($"{new string(' ', level + 4)}{child}");
                }
            }
            return previousStringBuilder.ToString();
        }
    }
}
