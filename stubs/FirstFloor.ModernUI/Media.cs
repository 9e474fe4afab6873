// Stand-in for Modern UI for WPF (not served here): the tree walk its navigation uses.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Windows.Media
{
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// The element's parents, nearest first, through the visual tree and, where it ends, the logical tree.
        /// </summary>
        public static IEnumerable<DependencyObject> GetAncestors(DependencyObject element)
        {
            DependencyObject parent = element;
            while ((parent = (parent is Visual ? VisualTreeHelper.GetParent(parent) : null) ?? LogicalTreeHelper.GetParent(parent)) != null)
            {
                yield return parent;
            }
        }
    }
}
