/*
 * Walks the WPF visual tree with VisualTreeHelper. It offers a depth-first search for a named
 * descendant of a given type, a lazy depth-first listing of all descendants of a type and an
 * upward search for the nearest ancestor of a type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Поиск элементов в визуальном дереве.
    /// </summary>
    public static class ControlFinder
    {
        public static T FindVisualChild<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            // A null parent yields null instead of being passed to VisualTreeHelper.
            if (parent == null)
            {
                return null;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Only FrameworkElements carry a Name, so other elements never match. Each child
                // is checked before its own subtree, and an earlier sibling's whole subtree is
                // searched before the next sibling.
                if (child is T found && (child as FrameworkElement)?.Name == name)
                {
                    return found;
                }

                var result = FindVisualChild<T>(child, name);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Results are produced lazily as the caller enumerates; the parent itself is never
        /// included, and each level of depth adds a nested iterator.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }

                foreach (var descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The search starts at the child's parent, so the child itself is never returned even when
        /// it is a T; the result is null when no ancestor is a T.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }
    }
}
