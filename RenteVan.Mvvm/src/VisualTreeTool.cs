/*
 * Searches the WPF visual tree below an element depth-first for descendants whose runtime type
 * equals a given type exactly. It returns them in pre-order, and can optionally pick one by its
 * Name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace RenteVan.Mvvm
{
    public static class VisualTreeTool
    {
        public static List<T> GetChildObjects<T>(DependencyObject obj, System.Type typename) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                // Exact type equality, so subclasses of typename are not matched even though they
                // are T. Recursion continues into every child, matched or not, so nested matches
                // are found too.
                if (child is T && (((T)child).GetType() == typename))
                {
                    childList.Add((T)child);
                }
                childList.AddRange(GetChildObjects<T>(child, typename));
            }
            return childList;

        }

        public static T GetChildObjects<T>(DependencyObject obj, System.Type typename, string name) where T : FrameworkElement
        {
            List<T> childrens = GetChildObjects<T>(obj, typename);

            if (childrens == null || childrens.Count == 0) return null;

            // Returns the first descendant with that Name, or null.
            return childrens.Where(A => A.Name == name).FirstOrDefault();
        }
    }

}
