/*
 * Extension methods for the setup user interface. They cover a tray-icon tooltip setter that goes
 * past the public length limit through reflection, and WPF tree walks that find parents or
 * children by type and name. Windows Forms folder, open and save dialogs return null or empty on
 * cancel, and there are small list helpers. Search-term highlighting wraps matches in bracket tags
 * carrying the brush colour from application resources. The array highlight methods join the items
 * with ##### and split them back after processing, and TryHighlightSearchTerm rejects terms
 * containing #, [ or ].
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using torneTec.SetupGen.MasterSetup.Helper.Properties;
using Tornetec.SetupGen.Logging;
using Application = System.Windows.Application;
using ContentOperations = System.Windows.ContentOperations;
using MessageBox = System.Windows.MessageBox;

namespace torneTec.SetupGen.MasterSetup.Helper.Extensions
{
    public static class DialogTypeExtensions
    {
        /// <summary>
        /// Writes NotifyIcon's private text field, which bypasses the public Text length check, and
        /// calls the private UpdateIcon(true) only when the icon is already added; if reflection
        /// fails, a warning is logged and Text is set to null.
        /// </summary>
        public static void SetLongText(this NotifyIcon @this, string text)
        {
            try
            {
                // ref. https://stackoverflow.com/questions/579665/how-can-i-show-a-systray-tooltip-longer-than-63-chars
                if (text.Length > 127)
                {
                    // For example, a 200-character text keeps its first 124 characters plus "...",
                    // 127 in all.
                    text = text.Substring(0, 124);
                    text += "...";
                }

                var t = typeof(NotifyIcon);
                var hidden = BindingFlags.NonPublic | BindingFlags.Instance;
                var textField = t.GetField("text", hidden);
                if (textField != null)
                    textField.SetValue(@this, text);
                // Fields that do not exist are skipped silently; an icon not yet added gets only
                // the stored field changed.
                var addedField = t.GetField("added", hidden);
                if (addedField != null && (bool) addedField.GetValue(@this))
                    t.GetMethod("UpdateIcon", hidden).Invoke(@this, new object[] {true});
            }
            catch (Exception e)
            {
                Logger.Instance.LogWarningMessage("Could not update NotifyIcon tooltip text. Reason: " + e.Message);
                @this.Text = null;
            }
        }

        /// <summary>
        ///     Tries to locate the first parent control of a given type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="this"></param>
        /// <returns></returns>
        public static T TryFindParent<T>(this DependencyObject @this) where T : DependencyObject
        {
            // The search starts from the parent, so the element itself is never returned even if
            // it is a T; it recurses until a match or a null parent.
            @this = @this.GetParentObject();
            if (@this == null) return null;

            if (@this is T parent)
                return parent;
            return @this.TryFindParent<T>();
        }

        /// <summary>
        ///     Returns the immediate parent control if it exists
        /// </summary>
        /// <param name="this"></param>
        /// <returns></returns>
        public static DependencyObject GetParentObject(this DependencyObject @this)
        {
            if (@this == null) return null;

            // Content elements try ContentOperations first and then the logical Parent, and they
            // never reach the visual-tree call below.
            if (@this is ContentElement contentElement)
            {
                var parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                return !(@this is FrameworkContentElement fce) ? null : fce.Parent;
            }

            if (@this is FrameworkElement frameworkElement)
            {
                var parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            // Any other DependencyObject, or a FrameworkElement whose logical Parent is null,
            // falls back to its visual parent.
            return VisualTreeHelper.GetParent(@this);
        }


        /// <summary>
        ///     Tries to locate the first child control with the given type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="this"></param>
        /// <returns></returns>
        public static T GetChild<T>(this DependencyObject @this) where T : DependencyObject
        {
            if (@this == null) return null;

            // The search is depth-first: each child's whole subtree is searched before the next
            // sibling, so a deep match under child 0 wins over a direct match at child 1.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(@this); i++)
            {
                var child = VisualTreeHelper.GetChild(@this, i);

                var result = child as T ?? GetChild<T>(child);
                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        ///     Returns all children of specific types from a main control
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="this"></param>
        /// <returns></returns>
        public static List<T> GetAllChilds<T>(this DependencyObject @this) where T : DependencyObject
        {
            var list = new List<T>();
            // Collects every matching descendant in depth-first pre-order, including matches
            // nested inside other matches; the starting element itself is not included.
            GetLogicalChildCollection(@this, ref list);
            return list;
        }

        private static void GetLogicalChildCollection<T>(DependencyObject @this,
            ref List<T> logicalCollection) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(@this); i++)
            {
                var child = VisualTreeHelper.GetChild(@this, i);
                if (child == null) continue;
                if (child is T)
                    logicalCollection.Add(child as T);
                GetLogicalChildCollection<T>(child, ref logicalCollection);
            }
        }

        /// <summary>
        ///     Tries to locate a given Control type, using the WPF visual tree, and the child name, if it exists, otherwise it
        ///     returns the first one
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <param name="childName"></param>
        /// <returns></returns>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;

            var foundChild = default(T);

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // A child that is not a T is searched recursively, while a T with another name is
                // skipped without searching its subtree; with no name, the first T in depth-first
                // order is returned.
                if (child as T == null)
                {
                    foundChild = child.FindChild<T>(childName);

                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // Only FrameworkElements carry a Name, so other T children never match a given
                    // name.
                    if (!(child is FrameworkElement frameworkElement) || frameworkElement.Name != childName)
                        continue;

                    foundChild = (T) child;
                    break;
                }
                else
                {
                    foundChild = (T) child;
                    break;
                }
            }

            // Holds default(T), which is null, when nothing matched.
            return foundChild;
        }


        /// <summary>
        ///     Opens a folder dialog to select a folder path, returns true if successful, and sets 'path' to the absolute path of
        ///     the choice
        ///     otherwise the 'path' return empty
        /// </summary>
        /// <param name="this"></param>
        /// <param name="path">Absolute path or empty string</param>
        /// <param name="showNewFolderBtn"></param>
        /// <returns></returns>
        public static bool OpenFolderDialog(this DirectoryInfo @this, out string path,
            bool showNewFolderBtn = false)
        {
            var dialog = new FolderBrowserDialog
            {
                ShowNewFolderButton = showNewFolderBtn,
                Description = Resources.OpenFolderDialog_Select_path
            };

            // The given folder is preselected only if it exists.
            if (@this != null && @this.Exists) dialog.SelectedPath = @this.FullName;

            var result = dialog.ShowDialog();

            if (DialogResult.OK == result)
            {
                path = dialog.SelectedPath;
                return true;
            }

            // Cancel or closing the dialog yields false with an empty string, never null.
            path = string.Empty;
            return false;
        }

        /// <summary>
        ///     Opens a file dialog and collects the path, returns selected file path if successful
        /// </summary>
        /// <param name="this"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static FileInfo OpenFileDialog(this FileInfo @this, string filter)
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = filter,
                Title = Resources.Select_a_file
            };

            // The dialog opens in the file's folder only when the file itself exists.
            if (@this != null && @this.Exists && @this.Directory != null)
                dialog.InitialDirectory = @this.Directory.FullName;

            var result = dialog.ShowDialog();

            return DialogResult.OK == result ? new FileInfo(dialog.FileName) : null;
        }

        /// <summary>
        ///     Opens a multi select file dialog and collect the affected file paths as result
        ///     returns the string array with paths if successful
        /// </summary>
        /// <param name="this"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static string[] OpenFileDialogMultiselect(this FileInfo @this, string filter)
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = filter,
                Title = Resources.Select_a_file
            };

            if (@this != null && @this.Exists && @this.Directory != null)
                dialog.InitialDirectory = @this.Directory.FullName;

            var result = dialog.ShowDialog();

            // FileNames holds the full paths of all chosen files; cancel gives null, not an empty
            // array.
            return DialogResult.OK == result ? dialog.FileNames : null;
        }

        /// <summary>
        ///     Saves dialog returns an empty FileInfo, if not saved, otherwise the path to the 'so called' saved file.
        /// </summary>
        /// <param name="this"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static FileInfo OpenSaveFileDialog(this FileInfo @this, string filter)
        {
            var dialog = new SaveFileDialog
            {
                Filter = filter,
                Title = Resources.Save_a_file
            };

            // Unlike the open dialogs, the file need not exist: its folder is used if present and
            // its name is prefilled.
            if (@this != null)
            {
                if (@this.Directory != null && @this.Directory.Exists)
                    dialog.InitialDirectory = @this.Directory.FullName;
                dialog.FileName = @this.Name;
            }

            var result = dialog.ShowDialog();

            // Cancel returns null.
            return DialogResult.OK == result ? new FileInfo(dialog.FileName) : null;
        }

        /// <summary>
        ///     Add a new item to an list if it doesnt exists already in the list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="this"></param>
        /// <param name="item"></param>
        public static void AddUnique<T>(this List<T> @this, T item)
        {
            // Uses Contains, so duplicates are judged by T's Equals through a linear scan on every
            // add.
            if (!@this.Contains(item)) @this.Add(item);
        }

        /// <summary>
        ///     Add a new pair of key and value by key to an list if it doesn't exists already in the list
        /// </summary>
        /// <typeparam name="T"> Type of the key</typeparam>
        /// <typeparam name="V"> Type of the value</typeparam>
        /// <param name="this"> <see cref="List{KeyValuePair{T,V}}" />
        /// <param name="item"> The key item to add to list</param>
        public static void AddUniqueByKey<T, V>(this List<KeyValuePair<T, V>> @this, KeyValuePair<T, V> item)
        {
            // The first pair with an equal key is replaced in place and keeps its position, so
            // [(a,1),(b,2)] plus (a,9) gives [(a,9),(b,2)]; stored keys must be non-null, since
            // Equals is called on them.
            for (var i = 0; i < @this.Count; i++)
                if (@this[i].Key.Equals(item.Key))
                {
                    @this[i] = item;
                    return;
                }

            @this.Add(item);
        }

        /// <summary>
        ///     Removes the last index of a list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="this"></param>
        public static void RemoveLast<T>(this List<T> @this)
        {
            // An empty list gives index -1, so RemoveAt throws ArgumentOutOfRangeException.
            var lastIndex = @this.Count() - 1;
            @this.RemoveAt(lastIndex);
        }

        /// <summary>
        ///     Highlights a search term in all targeted strings
        /// </summary>
        /// <param name="this">Collection of all strings to process</param>
        /// <param name="searchTerm">The term to highlight</param>
        /// <param name="index">The actual index of the searchterm</param>
        /// <param name="selected">The search term item is selected</param>
        /// <returns></returns>
        public static string[] HighlightSearchTerm(this string[] @this, string searchTerm, int index, bool selected)
        {
            // Joining the items makes the match numbering run across all of them: for items
            // ["ab","xab"], term "ab" and index 2, the second match, in the second item, is
            // underlined.
            return string.Join("#####", @this).HighlightSearchTerm(searchTerm, index, selected)
                .Split(new[] { "#####" }, StringSplitOptions.None);
        }

        /// <summary>
        ///     Highlights a search term in all targeted strings
        /// </summary>
        /// <param name="this">Collection of all strings to process</param>
        /// <param name="searchTerm">The term to to check for highlight</param>
        /// <returns></returns>
        public static bool TryHighlightSearchTerm(this string[] @this, string searchTerm)
        {
            // The result depends only on the term and the brush resource, not on whether the term
            // occurs in the text.
            return string.Join("#####", @this).TryHighlightSearchTerm(searchTerm);
        }

        /// <summary>
        ///     Highlights a search term in all targeted strings
        /// </summary>
        /// <param name="this">Collection of all strings to process</param>
        /// <param name="searchTerm">The term to highlight</param>
        /// <param name="index">The actual index of the searchterm</param>
        /// <param name="selected">The search term item is selected</param>
        /// <returns></returns>
        public static string HighlightSearchTerm(this string @this, string searchTerm, int index, bool selected)
        {
            try
            {
                var result = @this;
                var brush = Application.Current.Resources["HighlightSearchTermBrush"] as SolidColorBrush;
                // Without the brush resource, the text is returned unchanged.
                if (brush != null)
                {
                    // Backslash is escaped first so that the backslashes added afterwards are not
                    // doubled; unlisted characters stay regex syntax, and a pattern that fails to
                    // parse lands in the catch, which returns the original text.
                    searchTerm = searchTerm.Replace("\\", @"\\").Replace("*", @"\*").Replace(".", @"\.");
                    searchTerm = searchTerm.Replace("+", @"\+").Replace("(", @"\(").Replace(")", @"\)");
                    searchTerm = searchTerm.Replace("?", @"\?").Replace("|", @"\|");
                    searchTerm = searchTerm.Replace("^", @"\^").Replace("$", @"\$");
                    var regex = new Regex(searchTerm ?? "", RegexOptions.IgnoreCase);
                    result = regex.Replace(result, m =>
                        {
                            // The index counts down once per match from left to right, and only
                            // the match where it reaches 0 is underlined when selected; index 3
                            // underlines the third match, while index 0 goes to -1 and underlines
                            // none.
                            index--;
                            if (index == 0 & selected)
                                return $"[b][color={brush.Color}][u]{m.Value}[/u][/color][/b]";
                            return $"[b][color={brush.Color}]{m.Value}[/color][/b]";
                        }
                    );
                }

                return result;
            }
            catch (Exception)
            {
                return @this;
            }
        }


        /// <summary>
        ///     Highlights a search term in all targeted strings
        /// </summary>
        /// <param name="this">Collection of all strings to process</param>
        /// <param name="searchTerm">The term to to check for highlight</param>
        /// <returns></returns>
        public static bool TryHighlightSearchTerm(this string @this, string searchTerm)
        {
            try
            {
                // Terms containing #, [ or ] are rejected first; the term is then escaped and
                // compiled exactly as in HighlightSearchTerm, so true means the pattern parses and
                // the brush exists, and a null term ends in the catch as false.
                if (searchTerm.Contains('#') || searchTerm.Contains('[') || searchTerm.Contains(']'))
                    return false;

                var brush = Application.Current.Resources["HighlightSearchTermBrush"] as SolidColorBrush;
                if (brush != null)
                {
                    searchTerm = searchTerm.Replace("\\", @"\\").Replace("*", @"\*").Replace(".", @"\.");
                    searchTerm = searchTerm.Replace("+", @"\+").Replace("(", @"\(").Replace(")", @"\)");
                    searchTerm = searchTerm.Replace("?", @"\?").Replace("|", @"\|");
                    searchTerm = searchTerm.Replace("^", @"\^").Replace("$", @"\$");
                    var regex = new Regex(searchTerm ?? "", RegexOptions.IgnoreCase);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class RichTextBoxExtension
    {
        public static void Print(this System.Windows.Controls.RichTextBox control)
        {
            // Selecting all text changes the control's selection as a side effect; only the plain
            // text is handed to the Windows Forms RichTextBox, so formatting is not carried over
            // to printing.
            control.SelectAll();
            var w =
                new RichTextBoxPrintHelper(new System.Windows.Forms.RichTextBox {Text = control.Selection.Text});
            w.PrintRTF();
        }
    }
}
