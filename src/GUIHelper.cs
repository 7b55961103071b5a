using System;
using System.Windows;

namespace RalvoNia
{
    public static class GUIHelper
    {
        /// <summary>
        /// Merges the resource dictionary at the pack URI into the application resources, where
        /// the windows' FindResource and TryFindResource look.
        /// </summary>
        public static void LoadResource(string uri)
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(uri, UriKind.Absolute);
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }

        /// <summary>
        /// The first descendant of type T, of that Name when childName is not null, or null. It
        /// walks the logical tree, so it also works on fresh DataTemplate content that stands in
        /// no window yet.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject element = child as DependencyObject;
                if (element == null)
                {
                    continue;
                }
                FrameworkElement named = element as FrameworkElement;
                if (element is T && (childName == null || (named != null && named.Name == childName)))
                {
                    return (T)element;
                }
                T found = FindChild<T>(element, childName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
